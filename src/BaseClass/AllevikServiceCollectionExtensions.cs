/*
 * Registers what the framework needs at startup: options, logging, HTTP and action context
 * accessors, the IAllevikService implementation, an HTML encoder, and MVC configured with the
 * framework's filters, global model binder and System.Text.Json settings. The overload taking
 * setupAction runs the same registrations and then attaches the option configuration. Hosts pass
 * their own login filter to replace the default LoginCheck.
 */
using System;
using System.Buffers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Text.Json;
using System.Text.Json.Serialization;
using Allevik.FrameWorkCore.BaseClass.Filter;
using Allevik.FrameWorkCore.BaseClass.ModelBindler;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    ///     Allevik-specific extension methods for <see cref="IServiceCollection" />.
    /// </summary>
    internal static class AllevikServiceCollectionExtensions
    {
        /// <summary>
        ///     Add services required for Allevik-style Restful routing.
        ///
        /// </summary>
        /// <param name="services"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IServiceCollection AddAllevik(this IServiceCollection services, IFilterMetadata filter=null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            //startup中如果使用到options必须进行注入
            services.AddOptions();
            services.AddLogging();
            //注入契约来进行获取Request和Response相关请求方法
            services.AddHttpContextAccessor();
            // Registered as a singleton so code outside controllers can read the current
            // ActionContext through one shared accessor.
            services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
            // TryAdd keeps any IAllevikService the host registered earlier.
            services.TryAdd(ServiceDescriptor.Transient<IAllevikService, AllevikService>());
            // An encoder allowing all Unicode ranges replaces the default one, so non-Latin text
            // such as Chinese is written as-is in Razor output instead of as numeric character
            // references.
            services.AddSingleton(HtmlEncoder.Create(UnicodeRanges.All));
            
            services.AddMvc(opts =>
            {
                // Endpoint routing is off, so routes come from the classic MVC router configured
                // on the app builder.
                opts.EnableEndpointRouting = false;
                // Global filters of equal order run in the order added; the login filter is added
                // last, and a caller-supplied filter takes its place entirely rather than running
                // alongside LoginCheck.
                opts.Filters.Add(new GlobalExceptionFliter());
                //使用全局模型绑定器
                opts.UseGlobalModelBinder();
                opts.Filters.Add(new HandleExceptionAttribute());
                //如果子项目重写LoginChekc过滤器，则用子项目的，否则用框架的
                if (filter!=null) opts.Filters.Add(filter);
                else opts.Filters.Add(new LoginCheck());

            }).SetCompatibilityVersion(CompatibilityVersion.Version_2_2)
            .AddJsonOptions(opt =>
            {
                opt.JsonSerializerOptions.Converters.Add(new DatetimeJsonConverter());
                // A null naming policy keeps property names exactly as declared instead of
                // camelCase, and IncludeFields also serialises public fields.
                opt.JsonSerializerOptions.PropertyNamingPolicy = null;
                opt.JsonSerializerOptions.IncludeFields = true;
            });

            return services;
        }

        /// <summary>
        ///     Add services required for Allevik-style routing.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="setupAction"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IServiceCollection AddAllevik(this IServiceCollection services,
            Action<AllevikMvcOptions> setupAction, IFilterMetadata filter=null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (setupAction == null)
            {
                throw new ArgumentNullException(nameof(setupAction));
            }

            // Base registrations come first; setupAction then runs when
            // IOptions<AllevikMvcOptions> is first resolved.
            AddAllevik(services,filter);
            services.Configure(setupAction);

            return services;
        }
    }
}
