/*
 * Collects cookie names, a cache key and a login-source marker as static readonly strings, so
 * callers share one spelling of each. Every field here holds a fixed name or marker, not data.
 */
namespace Allevik.FrameWorkCore.ConstUtils
{
    public class ConstString
    {
        //登录来源
        public static readonly string LoginFromCookieName = "LoginFrom";
        /// <summary>
        /// 用友的token
        /// </summary>
        public static readonly string YonYouTokenCookieName = "YonYouCloudAccessToken";
        /// <summary>
        /// 用友对接重定向地址缓存
        /// </summary>
        public static readonly string YonYouRedrictUrlCacheKey = "YonYouRedrictUrlCacheKey";

        //TMS的登录token
        public static readonly string PowerTmsCookieName = "PowerTmsCookie";
        //记录TMS版本
        public static readonly string PowerTmsVersionCookieName = "PowerTmsVersionCookie";

        //登录人相关简单信息
        public static readonly string TmsUserIdCookieName = "TmsUserID";
        /// <summary>
        /// Only the cookie's name is fixed here; what is stored under it is decided by whatever
        /// code writes the cookie.
        /// </summary>
        public static readonly string TmsUserPassCookieName = "TmsUserPass";
         
        //版本
        public static readonly string VersionCookieName = "Version";
        //用友来源
        public static readonly string YonYouLoginFromMark = "YonYouCloud";
         
    }

}
