/*
 * Finds the logged-in user for the current request by checking the per-request store under "LU"
 * first, then the session cache, and copies a cache hit into the per-request store so later
 * lookups in the same request skip the cache. Logging in writes the user to both the session cache
 * and the per-request store; logging out removes the forced-quit marker, blanks the session entry
 * and deletes the session cookies. It also keeps the token and language per request, writes and
 * reads tick-valued cookies for last access and last login, and builds login URLs from
 * configuration. UserContextEx adds an SSO fallback: when no user is found for an access token, it
 * asks the SSO service about a refer token, stores the returned user and hands back the new
 * session ID as the access token.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Cookies;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;


namespace Allevik.FrameWorkCore.UserSession
{
    public static class UserContext
    {
        public static DTO_LOGIN_USER_INFO GetLoginUser()
        {
            return GetLoginUser(null);
        }

        /// <summary>
        /// Builds the key from the user's id, so a UserInfoId of 42 gives "42-whiteIpList".
        /// </summary>
        public static string GetIpWhiteListKey(DTO_LOGIN_USER_INFO userInfo)
        {
            return string.Format("{0}-whiteIpList", userInfo.UserInfoId);//不用usercode，因为重名
        }

        /// <summary>
        /// An empty ssid means "the current session", and a missing user then throws
        /// NotLoginException; with an explicit ssid a missing user returns null instead, so callers
        /// that pass a token must check for null.
        /// </summary>
        public static DTO_LOGIN_USER_INFO GetLoginUser(string ssid)
        {
            var userInfo = GetUserFormContext(ssid);

            if (userInfo != null)
            {
                return userInfo;
            }
            else
            {
                if (string.IsNullOrEmpty(ssid))
                    throw new NotLoginException("用户未登录");
                return null;
            }
        }
        /// <summary>
        /// A user already stored for this request is returned without comparing it to ssid; only a
        /// cache hit is copied into the per-request store, and a null cache or a miss returns null.
        /// </summary>
        private static DTO_LOGIN_USER_INFO GetUserFormContext(string ssid)
        {

            if (PerRequestData.GetValue("LU") is DTO_LOGIN_USER_INFO userInfo)
            {
                return userInfo;
            }
            ICache cache = null;
            cache = CacheManager.GetCache();
            if (cache != null)
            {
                DTO_LOGIN_USER_INFO user = null;
                // An empty ssid reads "LU" from the session the cache considers current; otherwise
                // the session named by ssid is read.
                if (string.IsNullOrEmpty(ssid))
                {
                    user = cache.Session.GetSession<DTO_LOGIN_USER_INFO>("LU");
                }
                else
                    user = cache.Session.GetSession<DTO_LOGIN_USER_INFO>(ssid, "LU");
                if (user != null)
                {
                    PerRequestData.SetValue("LU", user);
                    return user;
                }
            }
            return null;
        }
        public static bool IsForcedQuit()
        {
            // Uses the cache without a null check, so a cache must be configured before calling
            // this.
            ICache cache = CacheManager.GetCache();
            var ssid = cache.Session.SessionID;
            if (string.IsNullOrEmpty(ssid))
                return false;
            // A non-empty string stored under the session's forced key marks that session as
            // forced out; with no session ID the answer is false.
            var key = cache.Session.GetForcedKey(ssid);
            string value = cache.Get<string>(key);
            return !String.IsNullOrEmpty(value);
        }

        public static bool IsLogin()
        {
            return IsLogin(null);
        }

        /// <summary>
        /// Unlike GetLoginUser this never throws on a missing user or a lookup failure: errors are
        /// written to the local log file and false is returned.
        /// </summary>
        public static bool IsLogin(string ssid)
        {
            bool flag = false;
            try
            {
                var user = GetUserFormContext(ssid);
                if (user != null)
                {
                    flag = true;
                }
            }
            catch (Exception e)
            {
                LogEx.LogErrorLocalFile("UserContext.IsLogin", e);
            }
            return flag;
        }

        public static string GetLoginUrl()
        {
            // An "ssoSite" query value wins over configuration and is cut at its last slash, so
            // "a/b/login" becomes "a/b".
            var ssoSite = (string)ServiceLocator.HttpContext.Request.Query["ssoSite"];
            if (!string.IsNullOrEmpty(ssoSite))
            {
                var lastSlashIdx = ssoSite.LastIndexOf("/");
                var result = ssoSite.Substring(0, lastSlashIdx);
                return result;
            }
            else
            {
                // The configured Login URL is lowercased before conversion, so the path that comes
                // back is lowercase too.
                var loginUrl = AllevikFrameWorkCoreConfig.GetApiUrl("Login")
                    .ToLower();
                return ConvertLoginUrl(loginUrl);
            }
        }

        private static string ConvertLoginUrl(string loginUrl)
        {
            if (loginUrl.StartsWith("http"))
            {
                var sp = loginUrl.Split('/');
                if (sp.Length > 3)
                {
                    return "/" + string.Join("/",
                               sp.Skip(3).ToArray());
                }
                else
                {
                    return "/";
                }
            }
            return loginUrl;
        }

        public static string GetValidPage()
        {
            return AllevikFrameWorkCoreConfig.GetApiUrl("ValidPage");
        }

        public static string GetFileDownloadUrl()
        {
            return AllevikFrameWorkCoreConfig.GetApiUrl("FileDownload");
        }

        /// <summary>
        /// SetSession writes "LU" to the session cache and reports the session ID it used, which is
        /// returned; isOverWrite is passed through to the session cache as given.
        /// </summary>
        public static string SetLoginUser(DTO_LOGIN_USER_INFO user, bool isOverWrite = false)
        {
            var ssid = "";
            var mycache = CacheManager.GetCache();
            mycache.Session.SetSession("LU", user, out ssid, isOverWrite);
            //同步到当前线程上下文，否则会重新查
            PerRequestData.SetValue("LU", user);
            return ssid;
        }

        public static void ForcedQuitOthers(DTO_LOGIN_USER_INFO user)
        {
            var mycache = CacheManager.GetCache();
            // Hands the user and the "LU" key to the session cache, which performs the forced quit
            // for that user's other sessions.
            mycache.Session.ForcedQuitOthers(user, "LU");
        }
        /// <summary>
        /// 逻辑上下线员工
        /// </summary>
        /// <param name="user"></param>
        public static void SetLogicalLoginUser(DTO_LOGIN_USER_INFO user, string token = "")
        {
            if (!string.IsNullOrEmpty(token))
            {
                SetToken(token);
            }
            // Only the per-request store is written, so this user is seen for the rest of this
            // request but is not put into the session cache.
            PerRequestData.SetValue("LU", user);
        }

        //设置登录员工
        public static void SetLoginUser(string accessToken)
        {
            // The token is used as a session ID; a non-empty token with no session stores null,
            // while an empty token makes GetLoginUser throw before anything is stored.
            var user = GetLoginUser(accessToken);
            PerRequestData.SetValue("LU", user);
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public static void ClearLogin()
        {
            // Needs a live HTTP context, since the cookies below are read from the request and
            // deleted on the response.
            var mycache = CacheManager.GetCache();
            var ssid = mycache.Session.SessionID;
            if (!string.IsNullOrEmpty(ssid))
            {
                var key = mycache.Session.GetForcedKey(ssid);
                if (!string.IsNullOrEmpty(key))
                    mycache.Remove(key);
            }
            // Writing null under "LU" makes later session lookups find no user.
            mycache.Session.SetSession<string>("LU", null);

            //删除前端提交的用户信息（SSID）
            var cookieValue = ServiceLocator.HttpContext.Request.Cookies["SSID"];
            if (cookieValue != null)
            {
                ServiceLocator.HttpContext.Response.Cookies.Delete("SSID");
            }
            //删除前端提交的用户Session
            cookieValue = ServiceLocator.HttpContext.Request.Cookies["ASP.NET_SessionId"];
            if (cookieValue != null)
            {
                ServiceLocator.HttpContext.Response.Cookies.Delete("ASP.NET_SessionId");
            }
        }

        /// <summary>
        /// 用户的Cookie中的SSID
        /// </summary>
        /// <returns></returns>
        public static string GetUserCookieSsid()
        {
            // The SSID cookie wins; without it the ASP.NET Core session ID is used, and any
            // exception, such as reading Session when session support is not set up, yields null.
            try
            {
                if (ServiceLocator.HttpContext != null)
                {
                    var userssid = ServiceLocator.HttpContext.Request.Cookies["SSID"];
                    if (!string.IsNullOrEmpty(userssid))
                    {
                        return userssid;
                    }
                    else
                        return ServiceLocator.HttpContext.Session.Id;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }


        /// <summary>
        /// 当前登录员工Session key
        /// </summary>
        /// <returns></returns>
        public static string GetUserSessionID()
        {
            var cache = CacheManager.GetCache();
            return cache.Session.SessionID;
        }

        public static void SetUserSessionID(string ssid)
        {
            var cache = CacheManager.GetCache();
            cache.Session.SetSessionID(ssid);
        }

        public static string GetToken()
        {
            // Reads the same key that SetToken writes, spelled "LU_TOEKN"; when nothing is stored
            // the result is an empty string.
            var token = PerRequestData.GetValue("LU_TOEKN");
            if (token != null)
            {
                return token.ToString();
            }
            return "";
        }
        public static void SetToken(string token)
        {
            PerRequestData.SetValue("LU_TOEKN", token);
        }

        /// <summary>
        /// 设置当前用户登陆的语言
        /// </summary>
        /// <param name="language"></param>
        public static void SetUserLanguages(string language)
        {
            // Empty or null input is ignored, so an earlier language stays in place.
            if (!string.IsNullOrEmpty(language))
            {
                PerRequestData.SetValue("Language", language.ToLower());
            }
        }

        /// <summary>
        ///  获取当前用户登陆的语言
        /// </summary>
        /// <returns></returns>
        public static string GetUserLanguages()
        {
            // Falls back to "zh-cn" when no language was set for this request.
            if (PerRequestData.GetValue("Language") != null)
            {
                return PerRequestData.GetValue("Language").ToString().ToLower();
            }
            return "zh-cn";
        }

        /// <summary>
        /// 存储用户最后访问时间(仅用于web端，此方法不检测当前条件)
        /// </summary>
        public static void SetLastAccessDate()
        {
            // Writes the current local time as DateTime ticks, the value GetLastAccessDate parses
            // back; the cookie domain comes from SetCookieDomain.
            if (ServiceLocator.HttpContext != null)
            {
                CookieOptions myopt = new CookieOptions();
                myopt.SetCookieDomain();
                ServiceLocator.HttpContext.Response.Cookies.Append("LastAccessDate", DateTime.Now.Ticks.ToString(), myopt);
            }
        }

        /// <summary>
        /// 获取用户最后访问时间(仅用于web端，此方法不检测当前条件)
        /// </summary>
        public static long GetLastAccessDate()
        {
            // Returns -1 when there is no HTTP context or the cookie is missing or empty; a cookie
            // that fails to parse returns 0, because TryParse sets its out value to 0 on failure.
            long DateValue = -1;
            if (ServiceLocator.HttpContext != null)
            {
                var cookieVal = ServiceLocator.HttpContext.Request.Cookies["LastAccessDate"];
                if (!string.IsNullOrEmpty(cookieVal) && Int64.TryParse(cookieVal, out DateValue))
                {
                    return DateValue;
                }
            }
            return DateValue;
        }

        /// <summary>
        /// 获取用户最后登录时间(仅用于web端，此方法不检测当前条件)
        /// </summary>
        public static long GetLastLoginDate()
        {
            // Same rules as GetLastAccessDate: -1 for no context or no cookie, 0 for a value that
            // does not parse.
            Int64 DateValue = -1;
            if (ServiceLocator.HttpContext != null)
            {
                var cookieVal = ServiceLocator.HttpContext.Request.Cookies["LastLoginDate"];
                if (!string.IsNullOrEmpty(cookieVal) && Int64.TryParse(cookieVal, out DateValue))
                {
                    return DateValue;
                }
            }
            return DateValue;
        }


        /// <summary>
        /// 存储用户最后登录时间(仅用于web端，此方法自动判断是否记录)
        /// </summary>
        public static void SetLastLoginDate()
        {
            // IsLogin logs errors and returns false instead of throwing, so a failed lookup simply
            // writes no cookie.
            if (!UserContext.IsLogin()) return;
            var _login = AllevikFrameWorkCoreConfig.GetLoginSettings();
            //只有开启了超时退出功能才写入该值；减少一次无意义的输出
            if (ServiceLocator.HttpContext != null && _login.v1 != -1 && _login.v2 != -1)
            {
                CookieOptions myopt = new CookieOptions();
                myopt.SetCookieDomain();
                ServiceLocator.HttpContext.Response.Cookies.Append("LastLoginDate", DateTime.Now.Ticks.ToString(), myopt);
            }
        }

        /// <summary>
        /// 清除最后访问时间(仅用于web端，此方法自动检查条件)
        /// </summary>
        public static void ClearLastDate()
        {
            if (ServiceLocator.HttpContext != null)
            {
                // Both timestamp cookies are deleted together, so the last-login and last-access
                // reads fall back to -1 on the next request.
                ServiceLocator.HttpContext.Response.Cookies.Delete("LastLoginDate");
                ServiceLocator.HttpContext.Response.Cookies.Delete("LastAccessDate");
            }
        }
    }

    public class UserContextEx
    {
        /// <summary>
        /// Built once and then reused; the configured Login URL is lowercased and made to end in
        /// "login/", so "x/account" becomes "x/account/login/" and "x/login" becomes "x/login/".
        /// </summary>
        private static string _SSologinUrl;
        public static string SSologinUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_SSologinUrl))
                {
                    _SSologinUrl = AllevikFrameWorkCoreConfig.GetApiUrl("Login").ToLower();
                    if (!_SSologinUrl.EndsWith("/"))
                        _SSologinUrl += "/";
                    if (!_SSologinUrl.EndsWith("login/"))
                        _SSologinUrl += "login/";
                }
                return _SSologinUrl;
            }
        }

        /// <summary>
        /// Tries the existing session named by access_token first; a lookup error, including
        /// NotLoginException for an empty token, is logged and the SSO check with refer_token is
        /// tried next. Only that SSO path changes access_token, setting it to the new session ID or
        /// to "" on failure.
        /// </summary>
        public static bool IsLogin(ref string access_token, string refer_token)
        {
            // Logs only whether each token is present, masking any value as "***".
            LogEx.LogDebug($"UserContextEx.IsLogin.access_token={(string.IsNullOrEmpty(access_token) ? "" : "***")},refer_token={(string.IsNullOrEmpty(refer_token) ? "" : "***")}");
            try
            {
                try
                {
                    var user = UserContext.GetLoginUser(access_token);
                    if (user != null)
                        return true;
                }
                catch (Exception ex)
                {
                    LogEx.LogError(new Exception("UserContextEx.IsLogin.UserContext.GetLoginUser.Error", ex));
                }
                if (!string.IsNullOrEmpty(refer_token))
                    return CheckSSOLogin(refer_token, out access_token);
                return false;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("UserContextEx.IsLogin.Error", ex));
                return false;
            }
        }

        public static bool IsLogin(ref string access_token)
        {
            return IsLogin(ref access_token, null);
        }

        private static bool CheckSSOLogin(string refer_token, out string access_token)
        {
            // Set before the try so the out value is "" on every failure path.
            access_token = "";
            try
            {
                var r = new HttpHelper();
                access_token = string.Empty;

                // The refer token is URL-escaped and sent as the ssid query value of a GET to the
                // CheckLoginForSSO endpoint under SSologinUrl.
                var r2 = r.GetHtml(new HttpItem()
                {
                    Method = "Get",
                    URL = $"{SSologinUrl}CheckLoginForSSO?ssid={Uri.EscapeDataString(refer_token)}"
                });
                if (r2 != null && !string.IsNullOrEmpty(r2.Html))
                {
                    SSOCheckResult d = null;
                    try
                    {
                        // Bad JSON is logged and counts as not logged in, rather than reaching the
                        // outer handler.
                        d = JsonConvert.DeserializeObject<SSOCheckResult>(r2.Html);
                    }
                    catch(Exception ex)
                    {
                        LogEx.LogError(new Exception("CheckLoginForSSO登录异常",ex));
                        return false;
                    }
                    if (d == null || !d.IsLogin)
                        return false;
                    // The SSO user is stored in the session cache without overwriting, and the
                    // access token handed back is the session ID the cache reports afterwards.
                    UserContext.SetLoginUser(d.User, false);
                    access_token = UserContext.GetUserSessionID();
                    return true;
                }
                LogEx.LogError("UserContextEx.CheckSSOLogin.Error,r==null||r.Html==null");
                return false;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("UserContextEx.CheckSSOLogin.Error", ex));
                return false;
            }
        }
    }

    /// <summary>
    /// Shape of the SSO service's JSON reply; CheckSSOLogin reads only IsLogin and User from it.
    /// </summary>
    internal class SSOCheckResult
    {
        public DateTime ExpiryTime { get; set; }
        public bool IsLogin { get; set; }
        public DTO_LOGIN_USER_INFO User { get; set; }
    }
}
