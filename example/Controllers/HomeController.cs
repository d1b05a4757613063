using System.Collections.Generic;
using Allevik.Example.Models;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI;
using Microsoft.AspNetCore.Mvc;

namespace Allevik.Example.Controllers
{
    /// <summary>
    /// Behind the framework's login filter.
    /// </summary>
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return Content("Hello " + UserContext.GetLoginUser().UserName);
        }

        public IActionResult Fail()
        {
            throw new BusinessException("Something is wrong");
        }

        /// <summary>
        /// The edit form, buttons, rule editor and a labelled field (Views/Home/Form.cshtml); with an id the form edits.
        /// </summary>
        public IActionResult Form(int? id)
        {
            return View(id == null ? null : new DemoItemDto { ID = id.Value, NAME = "Item " + id, QTY = 2, STATUS = "N" });
        }

        /// <summary>
        /// The posted rule set (field "rulesValue") as a SQL WHERE over DemoItemDto's columns.
        /// </summary>
        [HttpPost]
        public IActionResult Rules(List<RuleSetValue> rules)
        {
            return Content(QtRuleSet.BuildSqlWhereByRuleForDB(rules, typeof(DemoItemDto)));
        }
    }
}
