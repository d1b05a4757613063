/*
 * Runs a group of configured HTTP requests one after another in Seq order. Each step's condition
 * is checked first: through MultConditionParser when it contains && or ||, and through Parser
 * otherwise. A step whose condition fails is logged and skipped. The URL, body and header values
 * are expanded by ExpressionParser with the shared variable dictionary, and the message is sent on
 * one static HttpClient. The reply text is stored as the step's MyResponse, where later conditions
 * and expressions can read it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Allevik.FrameWorkCore.Log;
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// WebDataHub-业务核心处理模块
    /// </summary>
    public class DataHubManager
    {
        /// <summary>
        /// One HttpClient is shared by every manager instance and every call, so connections are
        /// reused instead of a new client being created per request.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// 按Seq顺序执行一组请求：条件不成立的跳过，Url、Header、请求体按表达式解析后发送，返回结果存入MyResponse
        /// </summary>
        /// <param name="requests">一组请求，执行后Requests按Seq排序，response[n]即第n个</param>
        /// <param name="varDic">变量</param>
        /// <returns></returns>
        public RequestCollenction Execute(RequestCollenction requests, Dictionary<string, object> varDic = null)
        {
            // A null dictionary is replaced with an empty one because it is passed by reference to
            // every GetArgs call below.
            if (varDic == null) varDic = new Dictionary<string, object>();
            // Sorting reassigns requests.Requests, so after the call the caller's array is in Seq
            // order. Earlier steps run first, so their responses are available to later
            // conditions.
            requests.Requests = requests.Requests.OrderBy(r => r.Seq).ToArray();
            foreach (RequestContext context in requests.Requests)
            {
                //条件
                if (!string.IsNullOrEmpty(context.Condition))
                {
                    bool pass;
                    // A condition containing && or || anywhere goes to MultConditionParser, even
                    // when those characters sit inside a literal.
                    if (context.Condition.IndexOf("&&") > -1 || context.Condition.IndexOf("||") > -1)
                        pass = ConditionParser.MultConditionParser(context.Condition, context, requests);
                    else
                    {
                        JToken jtoken; string itemName;
                        // Parser signals success by returning a non-null context; its out values
                        // are not used here.
                        pass = ConditionParser.Parser(context.Condition, context, requests, out jtoken, out itemName) != null;
                    }
                    if (!pass)
                    {
                        LogEx.LogInfo(string.Format("{0} 第{1}个请求条件不成立，跳过：{2}", requests.Name, context.Seq, context.Condition));
                        continue;
                    }
                }

                RequestConfig config = context.Request;
                // varDic is passed by ref, so GetArgs may replace it, and the replacement is used
                // for the body and headers that follow.
                string url = ExpressionParser.GetArgs(config.Url, context, requests, ref varDic);
                // Method defaults to GET and is upper-cased, so "post" in the config is sent as
                // POST.
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(config.Method) ? "GET" : config.Method.ToUpper()), url);
                if (!string.IsNullOrEmpty(config.RequestTemplate))
                {
                    string body = ExpressionParser.GetArgs(config.RequestTemplate, context, requests, ref varDic);
                    // Body bytes use the configured encoding name, or UTF-8 when none is given. An
                    // unknown name makes Encoding.GetEncoding throw.
                    Encoding encoding = string.IsNullOrEmpty(config.Encoding) ? Encoding.UTF8 : Encoding.GetEncoding(config.Encoding);
                    message.Content = new ByteArrayContent(encoding.GetBytes(body));
                    if (!string.IsNullOrEmpty(config.ContentType))
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", config.ContentType);
                    LogEx.LogInfo(string.Format("{0} 第{1}个请求内容：{2}", requests.Name, context.Seq, body));
                }
                if (config.HttpHeaders != null)
                {
                    foreach (KeyValuePair<string, string> header in config.HttpHeaders)
                    {
                        string value = ExpressionParser.GetArgs(header.Value, context, requests, ref varDic);
                        // Headers that the request header collection refuses, such as
                        // Content-Type, are retried on the content headers. With no body there is
                        // no content, so such a header is dropped.
                        if (!message.Headers.TryAddWithoutValidation(header.Key, value) && message.Content != null)
                            message.Content.Headers.TryAddWithoutValidation(header.Key, value);
                    }
                }

                LogEx.LogInfo(string.Format("{0} 第{1}个请求：{2} {3}", requests.Name, context.Seq, message.Method, url));
                // Send blocks until the reply arrives. An exception from it leaves this method, so
                // later steps do not run.
                using (HttpResponseMessage reply = httpClient.Send(message))
                {
                    // The body is read synchronously and stored whatever the status code. A step
                    // skipped above keeps whatever MyResponse it already had.
                    string replyText = reply.Content.ReadAsStringAsync().Result;
                    LogEx.LogInfo(string.Format("{0} 第{1}个请求返回：{2} {3}", requests.Name, context.Seq, (int)reply.StatusCode, replyText));
                    context.MyResponse = new Response(replyText);
                }
            }
            return requests;
        }
    }
}
