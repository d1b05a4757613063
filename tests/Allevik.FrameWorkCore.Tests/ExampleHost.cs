using System;
using System.Net;
using System.Net.Http;
using Allevik.Example;
using Microsoft.AspNetCore.Builder;

namespace Allevik.FrameWorkCore.Tests
{
    /// <summary>
    /// The example host, built as its Program builds it and started once for the whole test run on its configured url.
    /// </summary>
    public static class ExampleHost
    {
        /// <summary>
        /// The example's url (appsettings.json); ALLEVIK_TEST_PORT moves it, for runs side by side.
        /// </summary>
        public static readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("ALLEVIK_TEST_PORT") ?? "5080");
        private static readonly Lazy<WebApplication> app = new Lazy<WebApplication>(() =>
        {
            var a = Program.Build(new string[0]);
            a.Urls.Add(Url);
            a.StartAsync().GetAwaiter().GetResult();
            return a;
        });

        public static WebApplication App => app.Value;

        /// <summary>
        /// A client with its own cookie jar that does not follow redirects.
        /// </summary>
        public static HttpClient Client(bool ajax = false, CookieContainer jar = null)
        {
            _ = App;
            var c = new HttpClient(new HttpClientHandler { CookieContainer = jar ?? new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };
            if (ajax) c.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
            return c;
        }
    }
}
