using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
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
    }
}
