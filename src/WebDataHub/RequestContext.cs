/*
 * One step of a request group: its order number, HTTP settings, optional condition, and the
 * response Execute stores after sending.
 */
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// Http请求执行过程上下文
    /// ....包含求请求所需要的所有参数
    /// </summary>
    public class RequestContext
    {
        /// <summary>
        /// 第几个request 
        /// </summary>
        public int Seq { set; get; }

        public RequestConfig Request { set; get; }

        /// <summary>
        /// 一个Request对应的if条件，目前只支持这种用法
        /// </summary>
        public string Condition { get; set; }

        public Request MyRequest { get; set; }
        /// <summary>
        /// Stays unchanged when the step's condition fails and the step is skipped.
        /// </summary>
        public Response MyResponse { get; set; }
    }
}
