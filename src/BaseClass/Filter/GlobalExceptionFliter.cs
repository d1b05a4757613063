/*
 * Last-resort exception filter that answers anything not already handled with HTTP 500. It logs
 * the request path and parameters around the exception and shows the log transaction id so the
 * entry can be found.
 */
using System;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Allevik.FrameWorkCore.BaseClass.Filter
{
    /// <summary>
    /// 全局未处理异常：记录日志并返回 500
    /// </summary>
    public class GlobalExceptionFliter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            // HandleExceptionAttribute marks login and business exceptions as handled, so they are
            // not logged twice here.
            if (context.ExceptionHandled)
            {
                return;
            }

            var request = context.HttpContext.Request;
            LogEx.LogError(new Exception(request.Path + ExceptionTool.GetParametersFromRequest(request), context.Exception));
            string msg = "服务器内部错误，日志ID:" + LogEx.GetTransactionId();
            if (request.IsAjaxRequest())
            {
                // Ajax callers get an ApiResult body; other callers get plain text. Both use
                // status 500.
                context.Result = new JsonResult(new ApiResult() { flag = false, resultCode = (int)ResultCode.Fail, msg = msg }) { StatusCode = 500 };
            }
            else
            {
                context.Result = new ContentResult() { Content = msg, ContentType = "text/plain; charset=utf-8", StatusCode = 500 };
            }
            context.ExceptionHandled = true;
        }
    }
}
