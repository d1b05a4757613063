/*
 * Exception type for business-rule failures that can carry an optional message code next to the
 * message; the one-argument constructor leaves MesssageCode null.
 */
using System;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 自定义的业务异常类型
    /// </summary>
    [Serializable]
    public class BusinessException : Exception
    {
        public string MesssageCode { get; set; }
        public BusinessException(string message)
            : base(message)
        { }

        public BusinessException(string message,string messageCode) : base(message)
        {
            MesssageCode = messageCode;
        }
    }
}
