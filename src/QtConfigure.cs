/*
 * Extension methods that wire the framework into an ASP.NET Core app in two steps:
 * AllevikConfigureServices registers options and services, and AllevikConfigure builds the
 * middleware pipeline. Each runs the caller's Initlize action last, after the framework's own
 * setup. UseSession depends on the cache and session services added in the services step, so the
 * two methods are meant to be used together.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using Microsoft.Extensions.WebEncoders;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.Log;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// 配置类，特殊字符的编码支持，会话保存机制
    /// </summary>
    public static class QtConfigure
    {
        /// <summary>
        /// 系统初始化时调用
        /// </summary>
        /// <param name="app">配置管道</param>
        /// <param name="env">配置环境变量</param>
        /// <param name="Initlize">留待用户自己实现初始化动作</param>
        /// <returns></returns>
        public static IApplicationBuilder AllevikConfigure(this IApplicationBuilder app, IWebHostEnvironment env, Action Initlize)
        {
            LogEx.LogInfo("NetCore系统初始化开始...." + typeof(QtConfigure).FullName + ",time=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
            // Registration order is pipeline order: whatever UseAllevik adds runs ahead of static
            // files, cookie policy, session and localization.
            app.UseAllevik();
            app.UseStaticFiles();
            app.UseCookiePolicy();
            app.UseSession();
            app.UseRequestLocalization();
            Initlize?.Invoke();
            LogEx.LogInfo("NetCore系统初始化完毕...." + typeof(QtConfigure).FullName + ",time=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
            return app;
        }


        /// <summary>
        /// 让系统使用allevik 框架 基于 NetCore
        /// </summary>
        /// <param name="services"></param>
        /// <param name="Initlize"></param>
        /// <returns></returns>
        public static IServiceCollection AllevikConfigureServices(this IServiceCollection services, Action Initlize, IFilterMetadata filter = null)
        {
            services.Configure<CookiePolicyOptions>(options =>
            {
                // Consent is never required and the SameSite floor is None, so cookies, the
                // session cookie included, go out on cross-site form posts.
                options.CheckConsentNeeded = context => false;
                //提交Form时候，跨域问题
                options.MinimumSameSitePolicy = SameSiteMode.None;
            });
            //用于支持UTF8编码
            services.Configure<WebEncoderOptions>(options =>
            {
                // Allowing all Unicode ranges stops the HTML encoder from turning non-Latin text
                // such as Chinese into numeric entities.
                options.TextEncoderSettings = new System.Text.Encodings.Web.TextEncoderSettings(System.Text.Unicode.UnicodeRanges.All);
            });
            // Code pages such as GBK, for md5(32,gbk,...) and RequestConfig.Encoding
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            services.AddAllevik(options =>
            {
            }, filter);
            //启用session
            services.AddDistributedMemoryCache();
            services.AddSession(options =>
            {
            });
            Initlize?.Invoke();

            return services;
        }
    }
}
