/*
 * Resolves app-relative paths such as "~/Content" to absolute paths under the web root of the
 * injected hosting environment. A null or empty path returns the web root itself.
 */
using Microsoft.AspNetCore.Hosting;
using System;
using System.Runtime.CompilerServices;


namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// Mvc核心类
    /// </summary>
    public class BaseHelper
    {
        private IWebHostEnvironment _env;
        public BaseHelper(IWebHostEnvironment env)
        {
            _env = env;

        }

        /// <summary>
        /// 获取绝对路径
        /// </summary>
        /// <param name="path">相对路径如“~/Content”</param>
        /// <returns>绝对路径</returns>
        public string MapPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return _env.WebRootPath;//相对于该项目
            }

            // Every "~/" is removed, then the path is split on both slash kinds with empty pieces
            // dropped. For example, "~/Content/img\a.png" becomes [Content, img, a.png], giving
            // webroot/Content/img/a.png.
            path = path.Replace("~/", "");
            var segments = path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

            return System.IO.Path.Combine(_env.WebRootPath, System.IO.Path.Combine(segments));
        }
    }
}
