using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    /// <summary>
    /// Login and session through the example host (LoginSettings: LoginTimeOut 8 h, ActiveTimeOut 1 h).
    /// </summary>
    public class LoginTests
    {
        private static string NewUser() => "user" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void LogoutEndsTheSession()
        {
            string ssid = Web.Login(NewUser());
            var logout = Web.Get("/Login/Logout", "SSID=" + ssid);
            Assert.Equal("", logout.Cookie("SSID"));
            Assert.Equal(HttpStatusCode.Redirect, Web.Get("/", "SSID=" + ssid).StatusCode);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SecondLoginForcesTheFirstOutOnlyWithSingleLogin(bool single)
        {
            string user = NewUser();
            string first = Web.Login(user, single);
            string second = Web.Login(user, single);
            Assert.NotEqual(first, second);

            Assert.Equal("Hello " + user, Web.Get("/", "SSID=" + second).Body());
            var answer = Web.Get("/", "SSID=" + first, ajax: true).Body();
            if (single)
                Assert.Contains("\"resultCode\":2,\"flag\":false,\"msgCode\":null,\"msg\":\"\\u60A8\\u7684\\u8D26\\u53F7", answer); // "您的账号已在其他地方登录": forced out
            else
                Assert.Equal("Hello " + user, answer);
        }

        [Theory]
        [InlineData(7.9, 0.9, true)]
        [InlineData(2, 1.1, false)]
        [InlineData(8.1, 0.1, false)]
        public void IdleOrOldSessionGoesBackToLogin(double loginHoursAgo, double accessHoursAgo, bool stays)
        {
            string ssid = Web.Login(NewUser());
            Func<double, long> ago = h => DateTime.Now.AddHours(-h).Ticks;

            var response = Web.Get("/Home/Index?a=1", $"SSID={ssid}; LastLoginDate={ago(loginHoursAgo)}; LastAccessDate={ago(accessHoursAgo)}");
            if (stays)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return;
            }
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/login?ReturnUrl=%2FHome%2FIndex%3Fa%3D1", response.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Redirect, Web.Get("/", "SSID=" + ssid).StatusCode); // the session is cleared
        }

        /// <summary>
        /// In a browser (cookie jar): an idle logout leaves the old LastAccessDate, which a new login outdates.
        /// </summary>
        [Fact]
        public void AfterAnIdleLogoutANewLoginReachesThePage()
        {
            var jar = new CookieContainer();
            var c = ExampleHost.Client(jar: jar);
            string user = NewUser();
            Func<HttpResponseMessage> login = () => c.PostAsync("/Login", new FormUrlEncodedContent(new Dictionary<string, string> { ["userName"] = user })).Result;
            login();
            jar.Add(new Uri(ExampleHost.Url), new Cookie("LastAccessDate", DateTime.Now.AddHours(-1.1).Ticks.ToString()));
            jar.Add(new Uri(ExampleHost.Url), new Cookie("LastLoginDate", DateTime.Now.AddHours(-2).Ticks.ToString()));
            Assert.Equal(HttpStatusCode.Redirect, c.GetAsync("/").Result.StatusCode);
            login();
            Assert.Equal("Hello " + user, c.GetAsync("/").Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The login filter hands the user's LANG on to the request, so labels are in that language.
        /// </summary>
        [Fact]
        public void LabelsFollowTheLoggedInUsersLanguage()
        {
            var c = ExampleHost.Client();
            c.PostAsync("/Login", new FormUrlEncodedContent(new Dictionary<string, string> { ["userName"] = NewUser(), ["lang"] = "en-us" })).Wait();
            Assert.Contains("<span id='lbl_NAME' class='requird-laber'>Name:</span>", c.GetAsync("/Home/Form").Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// A request without session but with Refer_Token: UserContextEx.IsLogin asks the login site's CheckLoginForSSO
        /// (the Login url of the XML settings, port 5080) and takes the user it answers into a new session.
        /// </summary>
        [Fact]
        public void SsoCheckTakesTheUserOfTheLoginSite()
        {
            string user = NewUser();
            string ssid = Web.Login(user);

            var response = Web.Get("/?Refer_Token=" + ssid);
            Assert.Equal("Hello " + user, response.Body());
            string taken = response.Cookie("SSID");
            Assert.NotEqual(ssid, taken);
            Assert.Equal("Hello " + user, Web.Get("/", "SSID=" + taken).Body());

            Assert.Equal(HttpStatusCode.Redirect, Web.Get("/?Refer_Token=" + Guid.NewGuid()).StatusCode);
        }
    }
}
