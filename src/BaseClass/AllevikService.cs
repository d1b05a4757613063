using System;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// Rest服务定义主访问类
    /// </summary>
    public class AllevikService : IAllevikService
    {
        private readonly AllevikMvcOptions _options;
        private readonly ILogger _logger;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="options"></param>
        /// <param name="loggerFactory"></param>
        public AllevikService(IOptions<AllevikMvcOptions> options, ILoggerFactory loggerFactory)
        {
            // Both arguments come from DI. IOptions resolves even without Configure, giving a
            // default AllevikMvcOptions.
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Value is read once here. The service is transient, so each resolution takes a new
            // snapshot.
            _options = options.Value;
            _logger = loggerFactory.CreateLogger<AllevikService>();
        }
    }
}
