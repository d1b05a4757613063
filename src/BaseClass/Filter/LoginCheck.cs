/*
 * Gates every action not marked AllowAnonymous. A token in the header or request may establish the
 * login, then login and timeout are checked. On failure the action is short-circuited with
 * GetNotLoginResult. On success the access time and language are refreshed. Subclasses may
 * override IsTimeOut and GetNotLoginResult.
 */
using System;
using System.Linq;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Allevik.FrameWorkCore.BaseClass.Filter
{
    /// <summary>
    /// 登录检查过滤器，子项目可继承重写
    /// </summary>
    public class LoginCheck : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            //匿名访问不检查
            if (context.ActionDescriptor.CheckCustomAttributesExist<AllowAnonymousAttribute>(true))
            {
                return;
            }

            var request = context.HttpContext.Request;
            // The header is read first; the request item is only a fallback.
            string token = request.Headers["Access_Token"].FirstOrDefault();
            if (string.IsNullOrEmpty(token))
            {
                token = request.Item("Access_Token");
            }
            string referToken = request.Item("Refer_Token");
            //带令牌的请求（App、单点登录）
            if ((!string.IsNullOrEmpty(token) || !string.IsNullOrEmpty(referToken)) && UserContextEx.IsLogin(ref token, referToken))
            {
                UserContext.SetToken(token);
                UserContext.SetLoginUser(token);
            }

            // Setting context.Result stops the action from running.
            if (!UserContext.IsLogin() || IsTimeOut())
            {
                context.Result = GetNotLoginResult(context.HttpContext);
                return;
            }
            // Stamped only after the timeout check, so IsTimeOut compares against the previous
            // access.
            UserContext.SetLastAccessDate();
            UserContext.SetUserLanguages(UserContext.GetLoginUser().LANG);
        }

        /// <summary>
        /// 登录超时或长时间未访问（LoginSettings），超时则退出登录
        /// </summary>
        public virtual bool IsTimeOut()
        {
            var settings = AllevikFrameWorkCoreConfig.GetLoginSettings();
            long now = DateTime.Now.Ticks;
            long lastLogin = UserContext.GetLastLoginDate();
            // A session never accessed since login counts its idle time from the login itself.
            long lastAccess = Math.Max(UserContext.GetLastAccessDate(), lastLogin);
            // Limits are in ticks, and -1 disables a check. Example: v2 = 18,000,000,000 logs the
            // user out after 30 idle minutes.
            if ((settings.v1 != -1 && lastLogin != -1 && now - lastLogin > settings.v1)
                || (settings.v2 != -1 && lastAccess != -1 && now - lastAccess > settings.v2))
            {
                UserContext.ClearLogin();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 未登录时的返回：ajax 返回 ApiResult，否则跳转登录页
        /// </summary>
        public virtual IActionResult GetNotLoginResult(HttpContext httpContext)
        {
            var request = httpContext.Request;
            if (request.IsAjaxRequest())
            {
                return new JsonResult(new ApiResult()
                {
                    flag = false,
                    resultCode = (int)ResultCode.Token,
                    msg = UserContext.IsForcedQuit() ? "您的账号已在其他地方登录，已被强制下线" : "用户未登录"
                });
            }
            // Example: /Home/Form?id=3 becomes ReturnUrl=%2FHome%2FForm%3Fid%3D3.
            return new RedirectResult(UserContext.GetLoginUrl() + "?ReturnUrl=" + Uri.EscapeDataString(request.Path + request.QueryString));
        }
    }
}
