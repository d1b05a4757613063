/*
 * Wires the framework's middleware into the app in a fixed order: an exception handler that logs
 * and writes the error message as plain text, the framework's exception middleware, the service
 * locator, then either the developer exception page or the status-code handler depending on the
 * environment, and finally the body-buffering AllevikMiddleware. Order matters because middleware
 * added earlier wraps everything added after it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Allevik.FrameWorkCore.Log;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 框架的任何方法和属性如果涉及到app.Use的方法
    /// 统一从本类提供入口方法支持程序启动
    /// </summary>
    internal static class AllevikMiddlewareExtensions
    {
        public static IApplicationBuilder UseAllevik(this IApplicationBuilder app)
        {
            if (app == null)
            {
                throw new System.ArgumentNullException(nameof(app));
            }

            app.UseExceptionHandler(builder => builder.Run(async (context) =>
            {
                await ErrorEvent(context);
            }));
            app.UseMiddleware<ExceptionHandlerMiddleWare>();
            //初始化IServiceProvider帮助类，方便获取ioc注册实例
            ServiceLocator.InitServiceProvider(app);
            // Outside Development, the status-code pages handler from
            // ExceptionMiddlewareExtensions writes a diagnostic report for error status responses
            // instead of the developer page.
            if (app.ApplicationServices.GetService<IWebHostEnvironment>().IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                ILogger<AllevikMiddleware> logger = app.ApplicationServices.GetService<ILoggerFactory>()
                    ?.CreateLogger<AllevikMiddleware>();
                app.ConfigureStatusCodeHandler(logger);
            }

            return app.UseMiddleware<AllevikMiddleware>();
        }

        private static Task ErrorEvent(HttpContext context)
        {
            // The exception comes from the feature set by the exception handler middleware; only
            // its message is sent to the client, while the log entry also carries the stack trace.
            var exception = context?.Features?.Get<IExceptionHandlerFeature>()?.Error
                            ?? context?.Features?.Get<IExceptionHandlerPathFeature>()?.Error;
            var msg = typeof(AllevikMiddlewareExtensions).FullName + "发生了异常：" + exception?.Message
                      + "," + exception?.StackTrace;
            LogEx.LogError(msg);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.Headers["X-Content-Type-Options"] = "nosniff";
            return context.Response.WriteAsync(typeof(AllevikMiddlewareExtensions).FullName + "发生了异常：" + exception?.Message);
        }
    }
}
