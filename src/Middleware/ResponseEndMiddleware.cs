/*
 * Short-circuits the pipeline for a response that earlier code has marked with the ResponseEnd
 * header, and otherwise passes the request on.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.Middleware
{
    public class ResponseEndMiddleware
    {
        public const string ResponseEnd = "ResponseEnd";
        private readonly RequestDelegate _next;

        public ResponseEndMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Removing the marker keeps it out of the response that is sent. Returning without calling
        /// _next means no later middleware runs.
        /// </summary>
        public Task Invoke(HttpContext context, ICorsPolicyProvider corsPolicyProvider)
        {
            //若响应头带有 ResponseEnd 就不再向下执行
            if (context.Response.Headers.ContainsKey(ResponseEnd))
            {
                //移除该标记，直接返回当前的响应
                context.Response.Headers.Remove(ResponseEnd);
                return Task.CompletedTask;
            }

            return _next.Invoke(context);
        }
    }
}
