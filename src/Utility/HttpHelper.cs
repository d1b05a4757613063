/*
 * Sends one synchronous HTTP request described by an HttpItem through a single shared HttpClient.
 * It returns the status and, when asked, the body decoded as text. Only POST attaches Postdata as
 * a body with the item's content type. Two separate timers bound first the wait for response
 * headers and then the body read, because the client itself has no timeout.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// Http请求参数
    /// </summary>
    public class HttpItem
    {
        public string URL { get; set; }
        /// <summary>
        /// GET或POST，默认GET
        /// </summary>
        public string Method { get; set; } = "GET";
        /// <summary>
        /// 请求超时（毫秒），默认100000
        /// </summary>
        public int Timeout { get; set; } = 100000;
        /// <summary>
        /// 读取响应超时（毫秒），默认30000
        /// </summary>
        public int ReadWriteTimeout { get; set; } = 30000;
        public string ContentType { get; set; } = "text/html";
        /// <summary>
        /// 读取响应的编码，为空时用UTF-8
        /// </summary>
        public Encoding Encoding { get; set; }
        /// <summary>
        /// Postdata的编码，为空时用UTF-8
        /// </summary>
        public Encoding PostEncoding { get; set; }
        public string Postdata { get; set; }
        /// <summary>
        /// String时把响应读入Html
        /// </summary>
        public ResultType ResultType { get; set; } = ResultType.String;
    }

    /// <summary>
    /// Http返回结果
    /// </summary>
    public class HttpResult
    {
        public string Html { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string StatusDescription { get; set; }
    }

    /// <summary>
    /// 基于HttpClient的Http请求；非2xx的响应同样返回结果和状态码
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// 所有调用共用一个客户端，所以不保存Cookie（否则一个调用方的登录Cookie会带给下一个调用方）
        /// </summary>
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler() { UseCookies = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public HttpResult GetHtml(HttpItem item)
        {
            // Any verb other than POST, PUT included, is sent without a body.
            var request = new HttpRequestMessage(new HttpMethod(item.Method.ToUpper()), item.URL);
            if (request.Method == HttpMethod.Post)
            {
                request.Content = new ByteArrayContent((item.PostEncoding ?? Encoding.UTF8).GetBytes(item.Postdata ?? ""));
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(item.ContentType);
            }
            // Timeout in milliseconds covers sending and waiting for headers only, because
            // ResponseHeadersRead makes Send return before the body arrives; the default 100000 is
            // 100 seconds.
            using (var cts = new CancellationTokenSource(item.Timeout))
            using (var response = _client.Send(request, HttpCompletionOption.ResponseHeadersRead, cts.Token))
            using (var readCts = new CancellationTokenSource(item.ReadWriteTimeout))
            {
                var result = new HttpResult() { StatusCode = response.StatusCode, StatusDescription = response.ReasonPhrase };
                // The body is read fully even when ResultType is not String, and is then
                // discarded.
                var bytes = response.Content.ReadAsByteArrayAsync(readCts.Token).GetAwaiter().GetResult();
                if (item.ResultType == ResultType.String)
                {
                    result.Html = (item.Encoding ?? Encoding.UTF8).GetString(bytes);
                }
                return result;
            }
        }
    }
}
