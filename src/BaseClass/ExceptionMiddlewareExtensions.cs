/*
 * Installs a status-code pages handler that, for error responses without a body, logs the error
 * and writes a plain-text report back to the client. The handler first logs a message built from
 * any exception the exception handler feature recorded, including its inner exception, to the
 * framework log and the console. The report then collects the status code, the current time, the
 * client IP from forwarding headers, browser and platform parsed from the User-Agent, and the
 * request path.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Allevik.FrameWorkCore.BaseClass.Browser;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    ///     异常中间件处理
    /// </summary>
    public static class ExceptionMiddlewareExtensions
    {
        /// <summary>
        ///     错误信息
        /// </summary>
        private class ErrorDetails
        {
            /// <summary>
            ///     Http状态码
            /// </summary>
            public int StatusCode { get; set; }

            /// <summary>
            ///     消息
            /// </summary>
            public string Message { get; set; }

            public override string ToString()
            {
                return "";
            }
        }

        /// <summary>
        ///     配置错误拦截
        /// </summary>
        /// <param name="app"></param>
        /// <param name="logger">日志</param>
        public static void ConfigureStatusCodeHandler(this IApplicationBuilder app, ILogger logger)
        {
            // UseStatusCodePages invokes the handler only for responses with a status between 400
            // and 599 that have no body yet.
            app.UseStatusCodePages(
                context => HandleError(context, logger));
        }

        private static Task HandleError(StatusCodeContext context, ILogger logger)
        {
            // For plain status codes such as 404 these features are absent, so exception is null
            // and the message parts become empty strings.
            var exception = context?.HttpContext?.Features?.Get<IExceptionHandlerFeature>()?.Error
                            ?? context?.HttpContext?.Features?.Get<IExceptionHandlerPathFeature>()?.Error;
            var msg = typeof(AllevikMiddlewareExtensions).FullName + "发生了异常：" + exception?.Message
                      + "," + exception?.StackTrace + "," + exception?.InnerException?.Message + ","
                      + exception?.InnerException?.StackTrace;
            LogEx.LogError(new Exception(msg, exception));

            Console.WriteLine(msg);
            //拿到上下文HttpRequest和HttpResponse
            var request = context.HttpContext.Request;
            var response = context.HttpContext.Response;
            var httpStatusCode = context.HttpContext.Response.StatusCode;

            var sb = new StringBuilder();
            sb.AppendLine("状态码：" + httpStatusCode);
            sb.Append("\r\n" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
            sb.Append($"\r\n.客户信息：");
            string IP = "";
            // The first X-Forwarded-For value is used when present, otherwise the Remote_Addr
            // header; either may be null, giving an empty IP field.
            if (request.Headers["X-Forwarded-For"].FirstOrDefault() != null)
            {
                IP = request.Headers["X-Forwarded-For"].FirstOrDefault()?.ToString().Trim();
            }
            else
            {
                IP = request.Headers["Remote_Addr"].FirstOrDefault()?.ToString().Trim();
            }

            sb.Append("\r\n\tIp:" + IP);
            UserAgent u = UserAgentParse.Parse(request.Headers["User-Agent"].FirstOrDefault());
            sb.Append("\r\n\t浏览器:" + u?.Browser);
            sb.Append("\r\n\t浏览器版本:" + u?.BrowserVersion);
            sb.Append("\r\n\t操作系统:" + u?.Platform);

            sb.Append($"\r\n.错误信息：");
            sb.Append("\r\n\t页面：" + @request?.Path.ToUriComponent());
            sb.Append("\r\n--------------------------------------------------------------------------------------------------");
            // The report is logged under ErrorCode.UnknownError whatever the status code was, and
            // the same text then becomes the response body.
            logger.LogFrameException(sb.ToString(), null, ErrorCode.UnknownError);

            response.ContentType = "text/plain; charset=utf-8";
            response.Headers["X-Content-Type-Options"] = "nosniff";
            return context.HttpContext.Response.WriteAsync(sb.ToString());
        }

        private static string GetErrorUrl(HttpContext context, int httpCode)
        {
            var loginUrl = UserContext.GetLoginUrl();
            // Appends /Login unless the URL already contains /login in any case, then adds the
            // error path; e.g. "/app" becomes "/app/Login/Error?httpCode=404&errorId=" followed by
            // the request's TraceIdentifier.
            if (!loginUrl.ToUpper().Contains("/LOGIN"))
            {
                loginUrl += "/Login";
            }

            var errorUrl = loginUrl + $"/Error?httpCode={httpCode}&errorId={context.TraceIdentifier}";
            return errorUrl;
        }
    }
}
