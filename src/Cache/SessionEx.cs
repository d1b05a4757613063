/*
 * Stores per-session values in an ICache under the key session id + session name. The session id
 * is resolved on each read: first from PerRequestData "SessionEx_SSID", then from the SSID cookie,
 * then from the ASP.NET session id (which is written back as the cookie), or a new GUID when there
 * is no HTTP context. A login user object is stored once under a per-user key built by GetUKey,
 * and the session key holds only that key string. Several sessions of the same user therefore
 * share one user record, and GetSession follows that indirection. ForcedQuitOthers enforces single
 * login by remembering each user's latest session key, removing the previous one and leaving a
 * short-lived forced marker behind.
 */
using System;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.UserSession;
using UserSessionExtends = Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.Utility;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// Session扩展
    /// </summary>
    public class SessionEx
    {
        /// <summary>
        /// The cache every session read and write goes through.
        /// </summary>
        private string _sessionID;
        public ICache cache;
        public SessionEx(ICache _cache)
        {
            this.cache = _cache;
        }

        public string SessionID
        {
            get
            {
                // The getter recomputes the id on every read, so a value assigned through the
                // setter is replaced next time. SetSessionID is what pins the id for the request.
                this._sessionID = GetSessionID();
                return this._sessionID;
            }
            set
            {
                _sessionID = value;
            }
        }

        /// <summary>
        /// 一般用于存放LOGINUSER
        /// LOGINUSER的key=SessionID+Key+"LU"
        /// </summary>
        /// <param name="sessionName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetSession<T>(string sessionName, T value)
        {

            string ssid = "";
            return SetSession(sessionName, value, out ssid);
        }

        public bool SetSession<T>(string sessionName, T value, out string ssid, bool isOverWrite = false)
        {

            // The default lifetime is CacheManager.LoginUserDefaultTimeSpan. A login setting v1
            // other than -1 replaces it.
            var expiry = DateTime.Now.Add(CacheManager.LoginUserDefaultTimeSpan);
            var cfgLoginSetting = AllevikFrameWorkCoreConfig.GetLoginSettings();
            if (cfgLoginSetting.v1 != -1)
            {
                // v1 is divided by 36000000000 to get hours. For example, v1 = 72000000000 gives
                // an expiry two hours from now.
                expiry = DateTime.Now.AddHours(cfgLoginSetting.v1 / 36000000000);
            }

            ssid = this.SessionID;
            string key = ssid + sessionName;
            if (value is FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO)
            {
                var user = value as FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO;
                // The user key combines TTID, UserID and UserInfoId, so the same user under
                // different TTIDs gets separate records.
                string UKey = GetUKey(user);
                var containsResult = cache.ContainsKey(UKey);

                // The shared user record is written only when it is absent or isOverWrite is set.
                // Otherwise the existing record stays, and only the session pointer below is
                // refreshed.
                if (!containsResult || isOverWrite)
                {
                    // When a record already exists, each list that is null or empty on the new
                    // object is taken from the stored one. For example, new RoleIDs [] with stored
                    // [1, 2] keeps [1, 2], so a partial login object does not erase them.
                    var ExistUser = cache.Get<FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO>(UKey);
                    if (ExistUser != null)
                    {
                        if ((user.ListApps == null || user.ListApps.Count == 0) && (ExistUser.ListApps != null && ExistUser.ListApps.Count > 0))
                        {
                            user.ListApps = ExistUser.ListApps;
                        }

                        if ((user.ListUdfButtons == null || user.ListUdfButtons.Count == 0) && (ExistUser.ListUdfButtons != null && ExistUser.ListUdfButtons.Count > 0))
                        {
                            user.ListUdfButtons = ExistUser.ListUdfButtons;
                        }

                        if ((user.AllDomain == null || user.AllDomain.Count == 0) && (ExistUser.AllDomain != null && ExistUser.AllDomain.Count > 0))
                        {
                            user.AllDomain = ExistUser.AllDomain;
                        }

                        if ((user.ListUdfDisplayForEdit == null || user.ListUdfDisplayForEdit.Count == 0) && (ExistUser.ListUdfDisplayForEdit != null && ExistUser.ListUdfDisplayForEdit.Count > 0))
                        {
                            user.ListUdfDisplayForEdit = ExistUser.ListUdfDisplayForEdit;
                        }

                        if ((user.ListUdfDisplayForQuery == null || user.ListUdfDisplayForQuery.Count == 0) && (ExistUser.ListUdfDisplayForQuery != null && ExistUser.ListUdfDisplayForQuery.Count > 0))
                        {
                            user.ListUdfDisplayForQuery = ExistUser.ListUdfDisplayForQuery;
                        }

                        if ((user.ListUdfSet == null || user.ListUdfSet.Count == 0) && (ExistUser.ListUdfSet != null && ExistUser.ListUdfSet.Count > 0))
                        {
                            user.ListUdfSet = ExistUser.ListUdfSet;
                        }

                        if ((user.ListUserLocations == null || user.ListUserLocations.Count == 0) && (ExistUser.ListUserLocations != null && ExistUser.ListUserLocations.Count > 0))
                        {
                            user.ListUserLocations = ExistUser.ListUserLocations;
                        }

                        if ((user.RoleIDs == null || user.RoleIDs.Count == 0) && (ExistUser.RoleIDs != null && ExistUser.RoleIDs.Count > 0))
                        {
                            user.RoleIDs = ExistUser.RoleIDs;
                        }
                    }

                    // 保存基础用户idToken ， 这样ttid  同一用户，多个tt后台，不会互踢
                    cache.Set(UKey, user, DateTime.Now.Add(CacheManager.LongTimeSpan));
                }

                // The session key stores only the user key string, and GetSession dereferences it.
                return cache.Set(key, UKey, expiry);
            }
            else
            {
                return cache.Set(key, value, expiry);
            }
        }



        public void ForcedQuitOthers(Allevik.FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO user, string sessionName)
        {
            Allevik.FrameWorkCore.Log.LogEx.LogDebug(string.Format("SessionEx.ForcedQuitOthers.user.LoginSingleOne=={0},userId={1},ttId={2}", user.LoginSingleOne, user.UserID, user.TTID));
            // Nothing happens unless the user has LoginSingleOne set.
            if (user.LoginSingleOne)
            {
                ////基于TT区分不同端。同一用户，同一时间，多个TT连接都有效。

                string ssid = this.SessionID;
                string key = ssid + sessionName;

                // This entry holds the full session key (ssid + sessionName) of the user's most
                // recent login.
                string ukey = GetUKey(user) + "_ref_ssid"; //访问超级管理tt管理用的ssid
                var ssidValue = cache.Get<string>(ukey);
                // A previous login with a different session key loses its session entry. It also
                // gets a three-minute forced marker, which lets that session tell that it was
                // pushed out rather than timed out.
                if (!string.IsNullOrEmpty(ssidValue) && ssidValue != key)
                {
                    //最后显示的结果是，之前登陆的用户有goodbye提示语句，而不是sessionTimeout;
                    cache.Remove(ssidValue);

                    var forecdKey = GetForcedKey(ssidValue);
                    cache.Set(forecdKey, forecdKey, DateTime.Now.AddMinutes(3));

                    Allevik.FrameWorkCore.Log.LogEx.LogDebug(string.Format("SessionEx.ForcedQuitOthers.Remove.user.LoginSingleOne=={0},userId={1},ttId={2},oldSid={3},newSid={4}", user.LoginSingleOne, user.UserID, user.TTID, ssidValue, key));
                }

                // The current login becomes the one to push out next time, with its entry
                // refreshed for LoginUserDefaultTimeSpan.
                cache.Set(ukey, key, DateTime.Now.Add(CacheManager.LoginUserDefaultTimeSpan));
            }
        }

        public string GetForcedKey(string ssid)
        {
            // Both "abc" and "abcLU" map to "abcLU_forced", so the marker is the same whether or
            // not the key already ends with "LU".
            var quitedSessionID = ssid.EndsWith("LU") ? ssid : ssid + "LU";
            return quitedSessionID + "_forced";
        }

        private string GetUKey(Allevik.FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO user)
        {
            return String.Format("login_user_model_{0}_{1}_{2}", user.TTID, user.UserID, user.UserInfoId);
        }

        /// <summary>
        /// 一般用于获取LoginUser
        /// </summary>
        /// <param name="sessionName"></param>
        /// <returns></returns>
        public T GetSession<T>(string sessionName)
        {
            return GetSession<T>(this.SessionID, sessionName);
        }

        /// <summary>
        /// 具备跨线程和子任务获取ssid ，此方法具备主动指定ssid的能力
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ssid"></param>
        /// <param name="sessionName"></param>
        /// <returns></returns>
        public T GetSession<T>(string ssid, string sessionName)
        {
            string key = ssid + sessionName;
            if (typeof(T) == typeof(FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO))
            {
                // For login users, the session key is first read as a string that may be the user
                // key.
                var ukey = cache.Get<string>(key);
                //base64最少66长度，所以，获取多TTID的时候，所以唯一检索要确定
                if (!string.IsNullOrEmpty(ukey) && ukey.Length < 50)
                {
                    // A non-empty value shorter than 50 characters is treated as a user key and
                    // dereferenced. Otherwise the object is read directly from the session key.
                    return cache.Get<T>(ukey);
                }
                else
                {
                    return cache.Get<T>(key);
                }
            }
            else
            {
                return cache.Get<T>(key);
            }
        }

        /// <summary>
        /// 一般用于移动LoginUser
        /// </summary>
        /// <param name="sessionName"></param>
        /// <returns></returns>
        public void Remove(string sessionName)
        {
            // Only the session entry is removed. The shared user record under its user key remains
            // in the cache.
            cache.Remove(this.SessionID + sessionName);
        }

        /// <summary>
        /// 设置SESSIONID
        /// </summary>
        /// <param name="ssid"></param>
        /// <param name="sessionName"></param>
        public void SetSessionID(string ssid)
        {
            // This pins the id for the rest of the request, because GetSessionID checks this entry
            // before cookies or the HTTP session.
            UserSessionExtends.PerRequestData.SetValue("SessionEx_SSID", ssid);

            if (ServiceLocator.HttpContext != null)
            {
                // The SSID cookie is only written when there is an HTTP context.
                SetSSIDCookie(ssid);
            }
        }

        /// <summary>
        /// 判断是否已经设置过SSID
        /// </summary>
        /// <returns></returns>
        public bool HasSSIDCookies()
        {
            if (ServiceLocator.HttpContext != null)
            {
                var ssidCookie = ServiceLocator.HttpContext.Request.Cookies["SSID"];
                if (ssidCookie != null && !String.IsNullOrEmpty(ssidCookie))
                {
                    return true;
                }
            }
            return false;
        }

        private string GetSessionID()
        {
            string ssid = string.Empty;
            try
            {
                #region 基于线程静态变量获取
                if (UserSessionExtends.PerRequestData.GetValue("SessionEx_SSID") != null)
                {
                    return UserSessionExtends.PerRequestData.GetValue("SessionEx_SSID").ToString();
                }

                #endregion

                //业务个别逻辑，客户端自己生成ID,在加载界面前，会发送一个公共Request 。服务器只要没有权限验证，就不会丢弃UserSessionID
                if (ServiceLocator.HttpContext == null)
                {
                    // Without an HTTP context, a new GUID is stored in PerRequestData so later
                    // reads in the same scope get the same id.
                    ssid = Guid.NewGuid().ToString("N");
                    UserSessionExtends.PerRequestData.SetValue("SessionEx_SSID", ssid);
                    return ssid;
                }

                var ssid1 = ServiceLocator.HttpContext.Request.Cookies["SSID"];
                if (!String.IsNullOrEmpty(ssid1))
                {
                    ssid = ssid1;
                }
                else
                {
                    //绝大部分情况，在ASP.NET中应该是不会处理到这里的。但是可能是在初始化阶段。
                    ssid = ServiceLocator.HttpContext.Session.Id;
                    // The ASP.NET session id is written back as the SSID cookie, so the next
                    // request resolves the id from the cookie.
                    SetSSIDCookie(ssid);
                }

                return ssid;
            }
            catch (Exception)
            {
                // After any exception, a fresh GUID is returned without being stored, so the next
                // call may produce a different id.
                ssid = Guid.NewGuid().ToString("N");
            }

            return ssid;
        }


        /// <summary>
        /// Passing isTask = true skips the cookie entirely. The calls shown here use the default of
        /// false.
        /// </summary>
        private static void SetSSIDCookie(string sessionID, bool isTask = false)
        {
            CookieOptions cookie = new CookieOptions();
            cookie.HttpOnly = true;
            if (!isTask)
            {
                SetCookieDomain(cookie);
                ServiceLocator.HttpContext.Response.Cookies.Append("SSID", sessionID, cookie);
            }
        }
        public static void SetCookieDomain(CookieOptions cookie)
        {
            string mainDomain = ServiceLocator.HttpContext.Request.Host.Host;
            // The pattern matches the last label before a listed suffix. For example, host
            // "app.shop.example.com" matches "example.com", giving the domain ".example.com",
            // which is shared across subdomains. A host that does not match, such as "localhost",
            // is used unchanged.
            Regex reg = new Regex(@"[^.]+\.(com.cn|com|net.cn|net|org.cn|org|gov.cn|gov|cn|mobi|me|info|name|biz|cc|tv|asia|hk|网络|公司|中国)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match result = reg.Match(mainDomain);
            if (result.Success)
            {
                // Groups[0] is the whole match, and the leading dot is added in front of it.
                mainDomain = "." + result.Groups[0];
            }
            cookie.Domain = mainDomain;
            cookie.Path = "/";
            cookie.HttpOnly = true;
            SetCookieSecure(cookie);
        }

        public static void SetCookieSecure(CookieOptions cookie)
        {
            if (cookie == null) return;
            // Secure is only ever set to true here, when the configuration reports a secure
            // connection. Otherwise it is left as it was.
            var ssl = AllevikFrameWorkCoreConfig.IsSecureConnection();

            if (ssl)
            {
                cookie.Secure = true;
            }
        }
    }
}
