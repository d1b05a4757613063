using Allevik.FrameWorkCore.Cache;
using Microsoft.AspNetCore.Http;

namespace Allevik.FrameWorkCore.Cookies
{
    /// <summary>
    /// Cookie 扩展
    /// </summary>
    public static class CookieExtensions
    {
        /// <summary>
        /// 设置 Cookie 的主域名、路径与安全选项
        /// </summary>
        public static void SetCookieDomain(this CookieOptions cookie)
        {
            SessionEx.SetCookieDomain(cookie);
        }
    }
}
