/*
 * Serves the example's login pages on top of UserContext. The GET form posts back to the POST
 * action along with the return address; that action builds a login user from the posted name,
 * stores it and redirects. Logout clears the session, and CheckLoginForSSO reports whether a
 * session id belongs to a logged-in user.
 */
using System;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allevik.Example.Controllers
{
    /// <summary>
    /// Login site of the example: the form, the login itself, logout and the SSO check the framework asks.
    /// </summary>
    [AllowAnonymous]
    public class LoginController : Controller
    {
        [HttpGet]
        public IActionResult Index(string ReturnUrl)
        {
            // ReturnUrl is HTML-encoded into the hidden field so it posts back as the same text; a
            // null ReturnUrl yields an empty value.
            return Content("<form method='post' action='/Login'><input name='userName'/><input name='password' type='password'/>"
                + "<input type='hidden' name='ReturnUrl' value='" + System.Net.WebUtility.HtmlEncode(ReturnUrl) + "'/><button>Login</button></form>", "text/html");
        }

        /// <summary>
        /// singleLogin: the user's other sessions are forced out.
        /// </summary>
        [HttpPost]
        public IActionResult Index(string userName, string password, string ReturnUrl, bool singleLogin = false, string lang = null)
        {
            var user = new DTO_LOGIN_USER_INFO { TTID = "1", UserID = userName, UserName = userName, UserInfoId = 1, LoginSingleOne = singleLogin };
            if (!string.IsNullOrEmpty(lang))
                user.LANG = lang;
            if (singleLogin)
                UserContext.ForcedQuitOthers(user);
            // The login date is stamped after the user is stored; LoginCheck.IsTimeOut measures
            // the session's age from it.
            UserContext.SetLoginUser(user, true);
            UserContext.SetLastLoginDate();
            // A missing or empty ReturnUrl sends the user to "/".
            return Redirect(string.IsNullOrEmpty(ReturnUrl) ? "/" : ReturnUrl);
        }

        public IActionResult Logout()
        {
            UserContext.ClearLogin();
            return Redirect(UserContext.GetLoginUrl());
        }

        public IActionResult CheckLoginForSSO(string ssid)
        {
            var user = UserContext.GetLoginUser(ssid);
            // When ssid matches no session, IsLogin is false and User is null; ExpiryTime is
            // always one hour after the server's local time.
            return Json(new { IsLogin = user != null, User = user, ExpiryTime = DateTime.Now.AddHours(1) });
        }
    }
}
