using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    /// <summary>
    /// Error answers of the example host's Demo/Crash: an exception that is not a business one, logged.
    /// </summary>
    public class ErrorTests
    {
        [Theory]
        [InlineData(true, "application/json", "\"resultCode\":99,\"flag\":false")]
        [InlineData(false, "text/plain", "")]
        public void ExceptionInAnAction(bool ajax, string type, string part)
        {
            var response = Web.Get("/Demo/Crash", ajax: ajax);
            string body = response.Body();
            Assert.Equal(500, (int)response.StatusCode);
            Assert.Equal(type, response.Content.Headers.ContentType.MediaType);
            Assert.Contains(part, body);

            // the answer names the log entry, which holds the path and the exception
            string id = Regex.Match(body, @"ID:(\d+)").Groups[1].Value;
            Assert.NotEqual("", id);
            var entry = new Regex(id + @"[^\n]*/Demo/Crash\s+demo crash");
            string dir = Path.Combine(AppContext.BaseDirectory, "txtLog");
            bool logged;
            for (int i = 0; !(logged = Directory.Exists(dir) && Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories).Any(f => entry.IsMatch(Read(f)))) && i < 50; i++)
                Thread.Sleep(100);
            Assert.True(logged, "no log entry " + id);
        }

        private static string Read(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// The example host redirects /Account/* before MVC and calls Response.End(): ResponseEndMiddleware stops the pipeline there.
        /// </summary>
        [Fact]
        public void ResponseEndStopsThePipeline()
        {
            var response = Web.Get("/Account/Login");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/Login", response.Headers.Location.OriginalString);
            Assert.False(response.Headers.Contains("ResponseEnd"));
            Assert.Equal("", response.Body());
        }
    }
}
