/*
 * Framework exception types plus ILogger extensions that format and write framework errors,
 * warnings and information. FrameException logs itself when it is constructed. It uses the given
 * ILogger when one is supplied and otherwise the static LogEx logger, so each construction writes
 * one entry. The ErrorCode overloads convert the enum to int and delegate to the int forms. Every
 * extension does nothing when the logger is null.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    internal class FrameException : Exception
    {
        public int MesssageCode { get; set; }


        /// <summary>
        /// The code goes only into the log entry. Neither constructor sets MesssageCode.
        /// </summary>
        public FrameException(Microsoft.Extensions.Logging.ILogger logger, string message, Exception ex = null, int code = -1) : base(message, ex)
        {
            if (logger == null)
            {
                //配置异常，无法使用logger,用传统日志
            }
            else
                logger.LogFrameException(message, ex, code);
            if (logger == null)
            {
                //不记录第二次
                Log.LogEx.LogError(this);
            }
        }


        public FrameException(Microsoft.Extensions.Logging.ILogger logger, string message, Exception ex = null, ErrorCode code = (ErrorCode.Default)) : this(logger, message, ex, (int)code)
        {
        }
    }

    internal static class FrameLogExtensions
    {
        public static void LogFrameException(this ILogger logger, string message, Exception ex = null, int code = -1)
        {
            // Built before the null check. For example, code -1, message m and no exception give
            // "错误:-1,m,,".
            var log = $"错误:{code},{message},{ex?.Message},{ex?.StackTrace}";
            if (logger == null)
                return;
            logger.LogError(ex, log);
        }

        public static void LogFrameException(this ILogger logger, string message, Exception ex = null, ErrorCode code = (ErrorCode.Default))
        {
            // This text already contains the exception message and stack trace, and the int
            // overload appends them again. The entry therefore shows them twice.
            var log = $"{message},{ex?.Message},{ex?.StackTrace}";
            if (logger == null)
                return;
            logger.LogFrameException(log, ex, (int)code);
        }

        public static void LogFrameWarning(this ILogger logger, string message, Exception ex = null)
        {
            var log = $"框架警告:{message},{ex?.Message},{ex?.StackTrace}";
            if (logger == null)
                return;
            logger.LogWarning(ex, log);
        }
        public static void LogFrameinfo(this ILogger logger, string message, Exception ex = null)
        {
            var log = $"框架信息:{message},{ex?.Message},{ex?.StackTrace}";
            if (logger == null)
                return;
            logger.LogInformation(ex, log);
        }
    }

    internal class IpForbiddenException
    {
        public IpForbiddenException()
        {
        }
    }

    public class NotLoginException : BusinessException
    {
        public NotLoginException(string message)
            : base(message)
        {
        }
    }


    public class TokenException : Exception
    {
        private string _loginUrl;
        public string LoginUrl
        {
            get { return _loginUrl; }
            set { _loginUrl = value; }
        }
        /// <summary>
        /// The single-argument constructor below leaves LoginUrl empty rather than null.
        /// </summary>
        public TokenException(string message, string loginUrl)
            : base(message)
        {
            _loginUrl = loginUrl;
        }
        public TokenException(string message) : this(message, string.Empty)
        {

        }
    }
}
