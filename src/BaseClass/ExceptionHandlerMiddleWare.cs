/*
 * Middleware that logs exceptions from the rest of the pipeline and marks the response as a server
 * error when nothing has been sent yet.
 */
using Microsoft.AspNetCore.Http;
using Allevik.FrameWorkCore.Log;
using System;
using System.Threading.Tasks;
namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 异常中间件处理
    /// </summary>
    public class ExceptionHandlerMiddleWare
    {
        readonly RequestDelegate next;

        public ExceptionHandlerMiddleWare(RequestDelegate _next)
        {
            next = _next;
        }

        public Task Invoke(HttpContext context)
        {
            try
            {
                // The downstream Task is returned, not awaited, so this catch sees only exceptions
                // thrown synchronously while next starts; failures inside the returned Task pass
                // outward to the handler installed by UseExceptionHandler.
                return next.Invoke(context);
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception($"{typeof(ExceptionHandlerMiddleWare).FullName}出现异常：", ex));
                // The error is logged and, if the response has not started, reported as a server error.
                if (!context.Response.HasStarted)
                {
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                }
                return Task.CompletedTask;
            }
        }
    }
}
