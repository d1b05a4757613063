/*
 * Extensions that read common values off an HttpRequest: AJAX detection, a parameter from query or
 * form, the parsed User-Agent, the Referer, the UI culture and the web root path.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Allevik.FrameWorkCore.BaseClass.Browser;
using System.Linq;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    ///     HttpRequest 扩展方法
    /// </summary>
    public static class HttpRequestExtions
    {
        /// <summary>
        ///     获取是否ajax请求
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static bool IsAjaxRequest(this HttpRequest req)
        {
            var isAjax = false;
            var header = req.Headers.ContainsKey("x-requested-with");
            if (header)
            {
                // Header names match in any case, but the value must equal "XMLHttpRequest"
                // exactly.
                isAjax = req.Headers["x-requested-with"] == "XMLHttpRequest";
            }

            return isAjax;
        }

        public static string Item(this HttpRequest req, string itemName)
        {
            // The query string wins; the form is read only when the query value is missing or
            // empty and the body has a form content type, otherwise the result is null.
            var res = req.Query[itemName].FirstOrDefault();
            if (string.IsNullOrEmpty(res))
            {
                if (!req.HasFormContentType)
                    return null;
                // Accessing Form reads and parses the request body synchronously on first use.
                res = req.Form[itemName].FirstOrDefault();
            }

            return res;
        }

        /// <summary>
        /// 扩展方法,获取访问客户端浏览器的UserAgent属性
        /// </summary>
        public static UserAgent GetUserAgent(this HttpRequest req)
        {

            var u = UserAgentParse.Parse(req.Headers["User-Agent"].FirstOrDefault());
            return u;
        }

        /// <summary>
        /// 扩展方法,获取访问客户端 来路Referer
        /// </summary>
        public static string GetHeaderReferer(this HttpRequest req)
        {
            Microsoft.Extensions.Primitives.StringValues referer;
            // When the header is missing, TryGetValue leaves an empty StringValues and
            // FirstOrDefault gives null.
            req.Headers.TryGetValue("Referer", out referer);
            var refstr = referer.FirstOrDefault();
            return refstr;
        }

        /// <summary>
        /// 获取UseLanguages
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static string GetUserLanguages(this HttpRequest req)
        {
            // The culture feature is set by the request localization middleware;
            // UICulture.ToString gives the culture name, e.g. "zh-CN".
            IRequestCultureFeature feature = req.HttpContext.Features.Get<IRequestCultureFeature>();
            string langs = feature.RequestCulture.UICulture.ToString();
            return langs;
        }

        /// <summary>
        /// 获取Web全局根路径
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static string GetWwwRoot(this HttpRequest req)
        {
            // Resolved per request from RequestServices using the older IHostingEnvironment
            // interface.
            var evn = req.HttpContext.RequestServices.GetService<Microsoft.AspNetCore.Hosting.IHostingEnvironment>();
            string result = evn.WebRootPath;
            return result;
        }

    }
}
