/*
 * Makes the request body readable more than once: each request's body is buffered and read fully
 * before the rest of the pipeline runs, then rewound so later model binding, filters or logging
 * can read it from the start. The constructor rejects null dependencies and keeps the service and
 * a typed logger.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    ///     请求处理中间件
    /// </summary>
    public class AllevikMiddleware
    {
        private readonly RequestDelegate _next;

        public AllevikMiddleware(RequestDelegate next, IAllevikService allevikService, ILoggerFactory loggerFactory)
        {
            if (next == null)
            {
                throw new ArgumentNullException(nameof(next));
            }

            if (allevikService == null)
            {
                throw new ArgumentNullException(nameof(allevikService));
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _next = next;
            AllevikService = allevikService;
            Logger = loggerFactory.CreateLogger<AllevikMiddleware>();
        }

        private IAllevikService AllevikService { get; }

        private ILogger Logger { get; }

        public async Task Invoke(HttpContext context, ICorsPolicyProvider corsPolicyProvider)
        {
            context.Request.EnableBuffering();
            // DrainAsync reads the stream to its end, which with buffering enabled copies the
            // whole body into the buffer; resetting Position to 0 afterwards is required,
            // otherwise the next reader would see an empty body.
            await context.Request.Body.DrainAsync(CancellationToken.None);
            context.Request.Body.Position = 0;
            await _next(context);
        }
    }
}
