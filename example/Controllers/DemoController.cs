using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.ExceptionEx;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allevik.Example.Controllers
{
    /// <summary>
    /// The framework's API envelope and error answers: a request read by ApiRequest, answered as ApiResult,
    /// ApiPageResult and JsonResultEx; an action that fails; what the request helpers read.
    /// </summary>
    [AllowAnonymous]
    public class DemoController : Controller
    {
        public class Note
        {
            public string Text { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// The request's Data (a JSON body or form fields) answered back in an ApiResult.
        /// </summary>
        [HttpPost]
        public IActionResult Echo()
        {
            var request = new ApiRequest<Note>(HttpContext);
            return Json(new ApiResult<Note> { flag = true, resultCode = (int)ResultCode.Success, data = request.Data, msg = request.Access_Token });
        }

        /// <summary>
        /// One page of notes.
        /// </summary>
        public IActionResult Page(int page = 1)
        {
            var search = new SearchParameters();
            search.PageInfo.CurrentPage = page;
            search.PageInfo.PageSize = 10;
            search.PageInfo.TotalCount = 23;
            return Json(new ApiPageResult<Note>(ResultCode.Success, new List<Note> { new Note { Text = "c", Date = new DateTime(2024, 5, 6, 7, 8, 9) } }, search));
        }

        public IActionResult JsonEx()
        {
            return new JsonResultEx(new Note { Text = "x", Date = new DateTime(2024, 5, 6, 7, 8, 9) });
        }

        /// <summary>
        /// With a code a business exception, else any other exception.
        /// </summary>
        public IActionResult Crash(string code)
        {
            if (code != null)
                throw new BusinessException("demo failure", code);
            throw new InvalidOperationException("demo crash");
        }

        /// <summary>
        /// What the request helpers read from this request.
        /// </summary>
        public IActionResult Client()
        {
            var agent = Request.GetUserAgent();
            return Json(new { Ajax = Request.IsAjaxRequest(), Item = Request.Item("k"), agent?.Browser, agent?.BrowserVersion, agent?.Platform,
                Language = Request.GetUserLanguages(), SameContext = ServiceLocator.HttpContext == HttpContext });
        }
    }
}
