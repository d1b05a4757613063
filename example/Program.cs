/*
 * Starts the example host. Build loads the settings file and listen addresses chosen by SysId,
 * creates the web application, and initializes the framework's settings and services. It then
 * hands the framework a callback that registers AutoMapper, the label dictionaries, the middleware
 * and the MVC route; Main runs the result.
 */
using System;
using System.Collections.Generic;
using Allevik.Example.Models;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.BaseClass;
using AutoMapper;
using Allevik.FrameWorkCore.Extensions;
using Allevik.FrameWorkCore.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Allevik.Example
{
    /// <summary>
    /// The host's part: load the settings, start the framework, add the MVC route.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The same key picks the config file in LoadConfigFile and initializes ServerSetting, so
        /// both must agree.
        /// </summary>
        public const string SysId = "demo";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var (file, urls) = ServerSetting.LoadConfigFile(SysId);
            // Content root is the build output directory, so relative files resolve there whatever
            // the working directory is.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(Program).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Configuration.AddJsonFile(file);
            builder.WebHost.UseUrls(urls);
            // Called after the JSON file is added to the configuration, so the framework sees its
            // values.
            ServerSetting.Initlize(builder.Configuration, SysId);
            builder.Services.AllevikConfigureServices(null);

            var app = builder.Build();
            app.AllevikConfigure(app.Environment, () =>
            {
                // CreateMissingTypeMaps lets AutoMapper build a map on first use for any type pair
                // without one; ValidateInlineMaps false skips validating those maps.
                Mapper.Initialize(cfg => { cfg.CreateMissingTypeMaps = true; cfg.ValidateInlineMaps = false; });
                // The labels: language -> key -> text
                GlobalStart.RegSomthing<DemoDb>(new Dictionary<string, Dictionary<string, string>>
                {
                    { "zh-cn", new Dictionary<string, string> { { "NAME", "名称" }, { "REMARK", "备注" } } },
                    { "en-us", new Dictionary<string, string> { { "NAME", "Name" }, { "REMARK", "Remark" } } }
                });
                // An old address sent on to the login page: Response.End() keeps the rest of the pipeline from running.
                app.Use((context, next) =>
                {
                    if (context.Request.Path.StartsWithSegments("/Account"))
                    {
                        context.Response.Redirect("/Login");
                        context.Response.End();
                    }
                    return next();
                });
                app.UseMiddleware<ResponseEndMiddleware>();
                // Example: "/" reaches Home/Index, and "/Home/Form/3" reaches Form with id 3.
                app.UseMvc(r => r.MapRoute("default", "{controller=Home}/{action=Index}/{id?}"));
            });
            return app;
        }
    }
}
