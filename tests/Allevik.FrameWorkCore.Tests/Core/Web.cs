using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Allevik.FrameWorkCore.Tests.Core
{
    /// <summary>
    /// Requests to the example host with the cookies the test names (no cookie jar, no redirects followed).
    /// </summary>
    public static class Web
    {
        private static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() =>
        {
            _ = ExampleHost.App;
            return new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { BaseAddress = new Uri(ExampleHost.Url) };
        });

        public static HttpResponseMessage Send(HttpMethod method, string path, string cookie = null, bool ajax = false, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            if (cookie != null) request.Headers.Add("Cookie", cookie);
            if (ajax) request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return Send(request);
        }

        public static HttpResponseMessage Send(HttpRequestMessage request) => client.Value.Send(request);

        public static HttpResponseMessage Get(string path, string cookie = null, bool ajax = false) => Send(HttpMethod.Get, path, cookie, ajax);

        public static string Body(this HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// The first value the response sets for the cookie, or null.
        /// </summary>
        public static string Cookie(this HttpResponseMessage response, string name)
        {
            var set = response.Headers.TryGetValues("Set-Cookie", out var values) ? values : Enumerable.Empty<string>();
            return set.Select(v => Regex.Match(v, "^" + name + "=([^;]*)")).Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
        }

        /// <summary>
        /// Logs the user in through the example's login form; gives the SSID cookie of the new session.
        /// </summary>
        public static string Login(string user, bool singleLogin = false)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["userName"] = user, ["password"] = "x", ["singleLogin"] = singleLogin.ToString() });
            var response = Send(HttpMethod.Post, "/Login", content: form);
            return response.Cookie("SSID");
        }
    }
}
