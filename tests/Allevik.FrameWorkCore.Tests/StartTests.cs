/*
 * Drives the example host over HTTP and checks the login filter and the error pipeline. An
 * anonymous request is redirected to the login page, a form login sets the SSID cookie and unlocks
 * the home page, and unknown paths get a 404 report naming the path. Ajax clients get JSON with
 * flag false and a resultCode instead of a redirect.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allevik.FrameWorkCore.Tests
{
    /// <summary>
    /// The example host starts the framework; the login filter and the error pipeline answer.
    /// </summary>
    public class StartTests
    {
        private static HttpResponseMessage Login(HttpClient c, string user)
        {
            // Posts the two form fields and blocks on Result, so the tests stay synchronous.
            return c.PostAsync("/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "userName", user }, { "password", "x" } })).Result;
        }

        [Fact]
        public void HostStartsLogsInAndReportsUnknownPaths()
        {
            // The shared cookie container carries the SSID session cookie from the login to the
            // following requests.
            var jar = new CookieContainer();
            var c = ExampleHost.Client(jar: jar);
            var r = c.GetAsync("/").Result;
            Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
            // The ReturnUrl is "/" URL-encoded, and OriginalString keeps the relative Location as
            // sent.
            Assert.Equal("/login?ReturnUrl=%2F", r.Headers.Location.OriginalString);

            r = Login(c, "alice");
            Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
            Assert.NotNull(jar.GetCookies(new System.Uri(ExampleHost.Url))["SSID"]);
            r = c.GetAsync("/").Result;
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("Hello alice", r.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.OK, c.GetAsync("/site.css").Result.StatusCode);
            r = c.GetAsync("/no/such/page").Result;
            Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
            var report = r.Content.ReadAsStringAsync().Result;
            Assert.Contains("404", report);
            Assert.Contains("/no/such/page", report);
        }

        [Fact]
        public void LoginFilterLetsAnonymousPassAndAnswersAjaxAndBusinessErrors()
        {
            Assert.Equal(HttpStatusCode.OK, ExampleHost.Client().GetAsync("/Login").Result.StatusCode);

            var ajax = ExampleHost.Client(ajax: true);
            var r = ajax.GetAsync("/Home/Index").Result;
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            var json = JObject.Parse(r.Content.ReadAsStringAsync().Result);
            // Without a login, the ajax client gets a 200 with resultCode 2 instead of the 302
            // that a plain client gets.
            Assert.False((bool)json["flag"]);
            Assert.Equal(2, (int)json["resultCode"]);

            Login(ajax, "bob");
            json = JObject.Parse(ajax.GetAsync("/Home/Fail").Result.Content.ReadAsStringAsync().Result);
            Assert.False((bool)json["flag"]);
            Assert.Equal(5, (int)json["resultCode"]);
            Assert.Equal("Something is wrong", (string)json["msg"]);
        }
    }
}
