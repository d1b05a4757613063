/*
 * Startup hooks: passes resource dictionaries to CacheResources and builds an error-page URL from
 * the login URL.
 */
using Microsoft.EntityFrameworkCore;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 框架启动时的全局类
    /// </summary>
    public class GlobalStart
    {
        public static void RegSomthing<T>(Dictionary<string, Dictionary<string, string>> reourceManager) where T : DbContext, new()
        {
            // A null dictionary skips the call entirely; otherwise CacheResources receives it and
            // AsyncPostResources is started.
            if (reourceManager != null)
                new CacheResources(reourceManager).AsyncPostResources();
        }


        /// <summary>
        ///     获取登陆URL
        /// </summary>
        /// <param name="httpCode"></param>
        /// <returns></returns>
        private static string GetErrorUrl(int httpCode)
        {
            var loginUrl = Allevik.FrameWorkCore.UserSession.UserContext.GetLoginUrl();
            if (!loginUrl.ToUpper().Contains("/LOGIN"))
            {
                loginUrl += "/Login";
            }

            // Same shape as the URL built in ExceptionMiddlewareExtensions, but errorId comes from
            // LogEx.GetTransactionId rather than the request's TraceIdentifier.
            var errorUrl = loginUrl + $"/Error?httpCode={httpCode}&errorId={LogEx.GetTransactionId()}";
            return errorUrl;
        }
    }
}
