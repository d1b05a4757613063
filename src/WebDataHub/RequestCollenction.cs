/*
 * Named group of request steps. Execute reorders Requests by Seq and uses Name as the prefix of
 * its log lines.
 */
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class RequestCollenction
    {
        /// <summary>
        /// 请求的名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 一组请求
        /// </summary>
        public RequestContext[] Requests { get; set; }
    }
}
