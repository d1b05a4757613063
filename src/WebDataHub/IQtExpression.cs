/*
 * Holds the expression texts, a request collection and the current request; compute returns its
 * result as a string.
 */
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public interface IQtExpression
    {
       string OptExperession { get; set; }
       string OrgExperession { get; set; }
       RequestCollenction Requests { get; set; }
       RequestContext CurrentRequest { get; set; }
       string compute();
    }
}
