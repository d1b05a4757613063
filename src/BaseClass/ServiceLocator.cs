/*
 * Gives code without constructor injection access to the application's root service provider and,
 * through the HTTP context accessor, to the current request.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 本类用于主动获取注入的实例
    /// </summary>
    public static class ServiceLocator
    {
        private static IApplicationBuilder instance;
        public static IServiceProvider Instance
        {
            get { return instance.ApplicationServices; }

        }

        internal static void InitServiceProvider(IApplicationBuilder app)
        {
            // Only the first builder is kept and later calls are ignored; Instance dereferences
            // it, so it must be set, as UseAllevik does, before use.
            if (instance == null)
            {
                instance = app;
            }
        }

        /// <summary>
        ///     通过主动获取Context来获取HttpContext
        /// </summary>
        public static HttpContext HttpContext =>
            instance == null ? null : Instance.GetService<IHttpContextAccessor>()?.HttpContext;

        /// <summary>
        ///     获取wwwroot path
        /// </summary>
        internal static string WebRootPath => instance == null ? null : Instance.GetService<IHostingEnvironment>()?.WebRootPath;
    }
}
