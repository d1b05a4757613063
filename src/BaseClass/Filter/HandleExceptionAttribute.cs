/*
 * Turns login exceptions into the not-logged-in answer, and business exceptions into an ApiResult
 * carrying their message and message code. Any other exception is left unhandled for
 * GlobalExceptionFliter.
 */
using System.Linq;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Allevik.FrameWorkCore.BaseClass.Filter
{
    /// <summary>
    /// 业务异常处理：未登录转登录检查的结果，业务异常返回 ApiResult，其余异常交给 GlobalExceptionFliter
    /// </summary>
    public class HandleExceptionAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            var ex = context.Exception;
            if (ex is NotLoginException || ex is TokenException)
            {
                // Prefers the LoginCheck among the action's filters, so a subclass's
                // GetNotLoginResult is used; a default one serves otherwise.
                var loginCheck = context.Filters.OfType<LoginCheck>().FirstOrDefault() ?? new LoginCheck();
                context.Result = loginCheck.GetNotLoginResult(context.HttpContext);
            }
            else if (ex is BusinessException businessException)
            {
                LogEx.LogError(ex);
                // No status code is set, so the JSON goes out with HTTP 200 and only resultCode
                // marks the failure.
                context.Result = new JsonResult(new ApiResult()
                {
                    flag = false,
                    resultCode = (int)ResultCode.Business,
                    msg = ex.Message,
                    msgCode = businessException.MesssageCode
                });
            }
            else
            {
                // Leaves ExceptionHandled false so the next exception filter still sees the error.
                return;
            }
            context.ExceptionHandled = true;
        }
    }
}
