/*
 * Exercises the WebDataHub request chain. The first test expects DataHubManager.Execute to run a
 * RequestCollenction in Seq order and to skip a request whose Condition is false. Before sending,
 * it expands @exp, @foreach and variable placeholders in URL, body and headers from earlier
 * replies. The private Endpoint is a loopback HTTP server that records every request it gets. The
 * theories call ExpressionParser.GetArgs and ConditionParser directly against a fixed earlier
 * reply built by Replies, with the request under evaluation at Seq 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Allevik.FrameWorkCore.WebDataHub;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.WebDataHub
{
    public class DataHubTests
    {
        /// <summary>
        /// The test's own endpoint: records "METHOD path?query|X-Auth|body" and answers by path.
        /// </summary>
        private sealed class Endpoint : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Filled by the listener thread under a lock on itself; the tests read it only after
            /// Execute has returned.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            public readonly string Url;

            public Endpoint(Func<string, string> reply)
            {
                // A TcpListener on port 0 gets a free port from the OS and is then stopped so
                // HttpListener can bind the same port. Another process could take the port in
                // between.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                // A background thread, so a GetContext that is still waiting does not keep the
                // test process alive. Requests are served one at a time, which keeps Seen in the
                // order the chain sent them.
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext c;
                        // An HttpListenerException, as when Dispose closes the listener, ends the
                        // thread.
                        try { c = listener.GetContext(); } catch (HttpListenerException) { return; }
                        string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                        // The entry has the form METHOD PathAndQuery|X-Auth|body. A missing header
                        // gives an empty middle part, e.g. "GET /token||".
                        lock (Seen) Seen.Add(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + "|" + c.Request.Headers["X-Auth"] + "|" + body);
                        // The reply is chosen by AbsolutePath only, so a query string does not
                        // change it.
                        byte[] b = Encoding.UTF8.GetBytes(reply(c.Request.Url.AbsolutePath));
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        c.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>
        /// Every request is built with a JSON content type. A null method and template leave them
        /// to the library; the first test expects such a request to go out as GET with an empty
        /// body.
        /// </summary>
        private static RequestContext Ctx(int seq, string url, string condition = null, string method = null, string template = null, Dictionary<string, string> headers = null)
        {
            return new RequestContext { Seq = seq, Condition = condition, Request = new RequestConfig { Url = url, Method = method, RequestTemplate = template, ContentType = "application/json", HttpHeaders = headers } };
        }

        [Fact]
        public void ExecuteRunsChainInSeqOrderSkipsFalseConditionUsesVariablesAndEarlierReplies()
        {
            // /token returns JSON with a token and two items, /order returns XML, and every other
            // path returns the plain text fine.
            using var ep = new Endpoint(path => path switch
            {
                "/token" => "{\"token\":\"t-1\",\"items\":[{\"id\":1,\"name\":\"a b\"},{\"id\":2,\"name\":\"c&d\"}]}",
                "/order" => "<r><code>OK</code><no>77</no></r>",
                _ => "fine"
            });
            string u = ep.Url;
            // The requests are listed out of Seq order. The assertions expect them to be sent, and
            // returned in done.Requests, as Seq 0, 1, 2, 3.
            var chain = new RequestCollenction
            {
                Name = "hub",
                Requests = new[]
                {
                    Ctx(3, u + "/done?no=@exp(response[2].r.no)", "response[0].token='t-1' && response[2].r.code='OK'"),
                    Ctx(1, u + "/never", "response[0].token==other"),
                    Ctx(2, u + "/order?sign=@exp(md5(32,utf-8,@pwd))", null, "post",
                        "{\"day\":\"@exp(now(0))\",\"names\":\"@foreach(i in response[0].items)@{@i.id=@exp(urlencode(@i.name));@}\"}",
                        new Dictionary<string, string> { { "X-Auth", "@exp(base64(utf-8,response[0].token))" } }),
                    Ctx(0, u + "/token"),
                }
            };
            // The date is taken before and after Execute so that a run across midnight still
            // passes.
            string before = DateTime.Now.ToString("yyyy-MM-dd");
            var done = new DataHubManager().Execute(chain, new Dictionary<string, object> { { "@pwd", "secret" } });
            // The day is cut from the recorded body of the second request: the 10 characters that
            // follow "day":".
            string day = ep.Seen[1].Substring(ep.Seen[1].IndexOf("\"day\":\"") + 7, 10);

            Assert.Contains(day, new[] { before, DateTime.Now.ToString("yyyy-MM-dd") });
            // In the expected names, item 1's 'a b' becomes a+b and item 2's 'c&d' becomes c%26d,
            // each followed by the ';' of the loop body.
            Assert.Equal(new[]
            {
                "GET /token||",
                "POST /order?sign=5ebe2294ecd0e0f08eab7690d2a6ee69|dC0x|{\"day\":\"" + day + "\",\"names\":\"1=a+b;2=c%26d;\"}",
                "GET /done?no=77||"
            }, ep.Seen);
            Assert.Equal(new[] { 0, 1, 2, 3 }, done.Requests.Select(r => r.Seq));
            Assert.Null(done.Requests[1].MyResponse);
            // The /order reply is detected as XML and is still read with dotted paths. The plain
            // fine reply gives its whole text for any path, such as x.
            Assert.Equal(ResponseType.Xml, done.Requests[2].MyResponse.ResultType);
            Assert.Equal("OK", done.Requests[2].MyResponse.GetJobjStrValue("r.code"));
            Assert.Equal("fine", done.Requests[3].MyResponse.GetJobjStrValue("x"));
        }

        /// <summary>
        /// A loop over an XML reply, and a GBK body and digest once the framework's start has registered the code pages.
        /// </summary>
        [Fact]
        public void ExecuteLoopsOverXmlReplyAndEncodesGbk()
        {
            // Called only for its side effect; no provider is built from the collection, and it
            // has to run before the GBK request.
            new ServiceCollection().AllevikConfigureServices(null);
            using var ep = new Endpoint(path => "<r><i><k>a</k><v>1</v></i><i><k>b</k><v>2</v></i></r>");
            // The loop walks both i elements of the XML reply, giving a=1;b=2;. The MD5 of the
            // Chinese text is taken over its GBK bytes, because the request's Encoding is set to
            // gbk.
            var gbk = Ctx(1, ep.Url + "/gbk", null, "post", "@foreach(i in response[0].r.i)@{@i.k=@i.v;@}@exp(md5(32,gbk,货单))");
            gbk.Request.Encoding = "gbk";
            new DataHubManager().Execute(new RequestCollenction { Name = "gbk", Requests = new[] { Ctx(0, ep.Url + "/xml"), gbk } }, new Dictionary<string, object>());
            Assert.Equal("POST /gbk||a=1;b=2;c84cb3dadc4d06fa2154e0d1b5264476", ep.Seen[1]);
        }

        /// <summary>
        /// Builds a two-request collection whose Seq 0 already holds a Response parsed from json,
        /// so response[0] paths resolve without any HTTP call. current, at Seq 1, is the request
        /// being evaluated.
        /// </summary>
        private static RequestCollenction Replies(string json, out RequestContext current)
        {
            current = Ctx(1, "x");
            return new RequestCollenction { Name = "hub", Requests = new[] { new RequestContext { Seq = 0, MyResponse = new Response(json) }, current } };
        }

        [Theory]
        [InlineData("@exp(md5(32,utf-8,response[0].s))", "900150983cd24fb0d6963f7d28e17f72")]
        [InlineData("@exp(md5(16,utf-8,@v))", "3cd24fb0d6963f7d")]
        [InlineData("@exp(md5base64(utf-8,response[0].s))", "kAFQmDzST7DWlj99KOF/cg==")]
        [InlineData("@exp(base64(utf-8,response[0].s))", "YWJj")]
        [InlineData("@exp(d_base64(utf-8,YWJj))", "abc")]
        [InlineData("@exp(sha(x,y,response[0].s))", "x_y_abc")]
        [InlineData("@exp(d_sha(x,response[0].s))", "x_abc")]
        [InlineData("@exp(urlencode(response[0].t))", "a+b%26c")]
        [InlineData("@exp(d_md5(32,utf-8,response[0].s))", "")]
        [InlineData("@exp(md5(32,utf-8,response[0].x))", "")]
        [InlineData("@exp(d_base64(utf-8,YWJj=))", "@exp(d_base64(utf-8,YWJj=))")]
        [InlineData("@exp(d_aes(k,CBC,PKCS7,0123456789abcdef,aes(k,CBC,PKCS7,0123456789abcdef,response[0].s)))", "abc")]
        [InlineData("@exp(d_aes(k,CBC,PKCS7,aes(k,CBC,PKCS7,response[0].s)))", "abc")]
        [InlineData("@exp(response[0].s+-+response[0].list[1].k)|@exp(now(0))", "abc-2|{today}")]
        [InlineData("@foreach(i in response[0].list)@{[@i.k:@exp(base64(utf-8,@i.k))]@}", "[1:MQ==][2:Mg==]")]
        [InlineData("@foreach(i in response[0].list)@{@i.kk-@i.k;@}", "7-1;8-2;")]
        public void GetArgsComputesTheExpressionFunctions(string template, string expected)
        {
            var requests = Replies("{\"s\":\"abc\",\"t\":\"a b&c\",\"list\":[{\"k\":1,\"kk\":7},{\"k\":2,\"kk\":8}]}", out var current);
            var vars = new Dictionary<string, object> { { "@v", "abc" } };
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // GetArgs runs on a task with a 5-second wait, so a template that never finishes fails
            // this case instead of hanging the run.
            var run = Task.Run(() => ExpressionParser.GetArgs(template, current, requests, ref vars));
            Assert.True(run.Wait(5000), "no end");
            string result = run.Result;
            // If the date changed during the call, {today} is ambiguous, so the case returns
            // without checking.
            if (today != DateTime.Now.ToString("yyyy-MM-dd")) return;
            Assert.Equal(expected.Replace("{today}", today), result);
        }

        /// <summary>
        /// == ignores case, so abc==ABC holds. A missing field equals null, and '' matches an empty
        /// string. &gt; and &lt; compare numbers and dates. Both = and == are accepted, and quotes
        /// around a value are optional. A string compared with &gt; 4 is false but does not stop
        /// the || from holding. A reply index that is not in the list makes the condition fail.
        /// </summary>
        [Theory]
        [InlineData("response[0].s==ABC", true)]
        [InlineData("response[0].s==abd", false)]
        [InlineData("response[0].x==null", true)]
        [InlineData("response[0].x==abc", false)]
        [InlineData("response[0].e==''", true)]
        [InlineData("response[0].s<>abd", true)]
        [InlineData("response[0].s<>abc", false)]
        [InlineData("response[0].e<>''", false)]
        [InlineData("response[0].x<>null", false)]
        [InlineData("response[0].n>4", true)]
        [InlineData("response[0].n<4", false)]
        [InlineData("response[0].d>2023-12-31", true)]
        [InlineData("response[0].s=='abc' && response[0].n>4", true)]
        [InlineData("response[0].s='abd' || response[0].n<4", false)]
        [InlineData("response[0].s>4 || response[0].n>4", true)]
        [InlineData("response[0].n>4&&response[0].n<9", true)]
        [InlineData("response[1].s==abc", false)]
        public void ConditionsDecideOnEarlierReplies(string condition, bool holds)
        {
            var requests = Replies("{\"s\":\"abc\",\"e\":\"\",\"n\":5,\"d\":\"2024-01-02\"}", out var current);
            // Compound conditions go through MultConditionParser, which returns a bool. A single
            // condition goes through Parser, where a non-null result means it held.
            bool result = condition.Contains("&&") || condition.Contains("||")
                ? ConditionParser.MultConditionParser(condition, current, requests)
                : ConditionParser.Parser(condition, current, requests, out JToken _, out string _) != null;
            Assert.Equal(holds, result);
        }
    }
}
