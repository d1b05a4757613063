/*
 * Binds a named configuration section onto a new object of type T using the options system.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    ///     获取相关配置
    /// </summary>
    internal class ConfigurationExtension
    {
        private readonly IConfiguration config;
        public ConfigurationExtension(IConfiguration configuration)
        {
            config = configuration;
        }

        /// <summary>
        ///     获取配置文件中特定session的内容
        /// </summary>
        /// <typeparam name="T">封装集合类</typeparam>
        /// <param name="sessionKey">session的String名称</param>
        /// <returns></returns>
        public T GetConfigSession<T>(string sessionKey) where T : class, new()
        {
            // A fresh service provider is built on every call, so nothing is cached; a missing
            // section yields a new T() with default values, and e.g. DbInfos binds
            // ConnectionStrings as a List<DbInfo>.
            return new ServiceCollection()
                .AddOptions()
                .Configure<T>(config.GetSection(sessionKey))
                .BuildServiceProvider()
                .GetService<Microsoft.Extensions.Options.IOptions<T>>()
                .Value;
        }
    }
}
