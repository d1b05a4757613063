/*
 * Settings for one HTTP call. Url, RequestTemplate and header values are expanded as expressions
 * before sending. Method defaults to GET and Encoding to UTF-8 when empty.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;
    
namespace Allevik.FrameWorkCore.WebDataHub
{
    public class RequestConfig
    {
        /// <summary>
        /// 接口地址
        /// </summary>
        public string Url { get; set; }
        public string Method { get; set; }
        public string ContentType { get; set; }
        public string RequestTemplate { get; set; }
        public string Encoding { get; set; }
        public Dictionary<string, string> HttpHeaders { get; set; }
    }
}
