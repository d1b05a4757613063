using Allevik.Example.Models;
using Allevik.FrameWorkCore.BaseClass.Controller;

namespace Allevik.Example.Controllers
{
    /// <summary>
    /// The framework's UDF actions (search templates, jobs, procedures, print templates) over the example's database.
    /// </summary>
    public class DemoUdfController : UdfController<DemoDb>
    {
    }
}
