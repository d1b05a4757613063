/*
 * Tests the general helpers on small nested models: XML, JSON and deep copy, attribute-driven
 * validation and dictionary conversion, EAN check digits, character rules, string masking and SQL
 * or script cleaning, lenient conversions, retries, curl parsing and the WebClientEx timeout. The
 * attributes on Order, Line and Node, with the Colors dictionary, decide which fields the
 * validation and conversion tests expect to be reported or converted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Utility
{
    /// <summary>
    /// The helpers callers use directly.
    /// </summary>
    public class UtilityTests
    {
        public class Colors : IConvertValue
        {
            /// <summary>
            /// Code-to-name pairs used by ConvertValue. The parameter is ignored, and a value
            /// outside the keys, such as "X", fails validation.
            /// </summary>
            public Dictionary<string, string> GetConvertDictionary(string param) => new Dictionary<string, string> { { "R", "Red" }, { "G", "Green" } };
        }

        public class Line
        {
            [Required]
            public string Sku { get; set; }
            [ConvertValue(typeof(Colors))]
            public string Color { get; set; }
        }

        public class Order
        {
            /// <summary>
            /// Simple character rule: "A-1" fails it below, as "a-b" does in the character theory.
            /// </summary>
            [DTOEdit("g", CharacterType = CharacterType.Simple)]
            public string No { get; set; }
            public string Note { get; set; }
            public int Qty { get; set; }
            public DateTime Day { get; set; }
            public List<Line> Lines { get; set; }
        }

        public class Pack
        {
            public List<int> Sizes { get; set; }
            public DayOfWeek Day { get; set; }
        }

        /// <summary>
        /// A node that may point at itself, with a required value that may be left null.
        /// </summary>
        public class Node
        {
            /// <summary>
            /// Required on a nullable int, so a Node with Count left null is reported under the
            /// field name Count.
            /// </summary>
            [Required]
            public int? Count { get; set; }
            public Node Next { get; set; }
        }

        /// <summary>
        /// The second line fails both Sku (a single space) and Color ("X" is not a Colors key). The
        /// 123 milliseconds check that the JSON keeps fractions of a second.
        /// </summary>
        private static Order NewOrder() => new Order
        {
            No = "A1", Note = "n", Qty = 2, Day = new DateTime(2024, 5, 6, 7, 8, 9, 123),
            Lines = new List<Line> { new Line { Sku = "s1", Color = "R" }, new Line { Sku = " ", Color = "X" } }
        };

        [Fact]
        public void XmlJsonAndCopyCarryNestedObjects()
        {
            // PreserveWhitespace keeps the single space of the second Sku. With the default
            // options, a whitespace-only element reads back as an empty string.
            var xml = System.Xml.Linq.XElement.Parse(NewOrder().ToXML(), System.Xml.Linq.LoadOptions.PreserveWhitespace);
            Assert.Equal("A1", (string)xml.Element("No"));
            Assert.Equal(2, (int)xml.Element("Qty"));
            // Each list item becomes its own Lines element directly under the root, with no
            // wrapper element.
            Assert.Equal(new[] { "s1", " " }, xml.Elements("Lines").Select(l => (string)l.Element("Sku")));
            Assert.Contains("\"Day\":\"2024-05-06T07:08:09.123\"", NewOrder().ToJson());
            var copy = NewOrder().QtCopy();
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, 123), copy.Day);
            Assert.Equal("X", copy.Lines[1].Color);
            Assert.Null(((Order)null).QtCopy());
            // Lists of values and enums are written as their values.
            xml = System.Xml.Linq.XElement.Parse(new Pack { Sizes = new List<int> { 1, 2 }, Day = DayOfWeek.Monday }.ToXML());
            Assert.Equal(new[] { "1", "2" }, xml.Elements("Sizes").Select(e => e.Value));
            Assert.Equal("Monday", (string)xml.Element("Day"));
        }

        [Fact]
        public void ValidationAppliesRequiredDictionaryCharacterAndScriptRules()
        {
            var order = NewOrder();
            order.No = "A-1";
            order.Note = "<script>alert(1)</script>";
            // ToDictionary throws on a repeated key, so this also requires each field to be
            // reported only once.
            var v = order.ToValidate().Validators.ToDictionary(m => m.Field, m => m.ErrorMessage);
            // Ordinal order puts "Lines[1].Color" before "Lines[1].Sku" before "No". Lines[0], Qty
            // and Day are not reported.
            Assert.Equal(new[] { "Lines[1].Color", "Lines[1].Sku", "No", "Note" }, v.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("不能为空", v["Lines[1].Sku"]);
            Assert.StartsWith("X不存在", v["Lines[1].Color"]);
            Assert.Equal("不能包含js特殊字符", v["Note"]);
            var read = NewOrder().ToConvertValue<Order>();
            Assert.Equal("Red", read.Lines[0].Color);
            Assert.DoesNotContain(read.ToValidate(false).Validators, m => m.Field == "Lines[0].Color");
            // With false, the conversion runs back from name to code and turns "Red" into "R".
            Assert.Equal("R", read.ToConvertValue<Order>(false).Lines[0].Color);
            Assert.False(order.ToValidate().IsValid);

            // A graph that points back at itself stops at the depth; a null required nullable is named.
            var node = new Node { Count = 1 };
            node.Next = node;
            // Validation returns instead of recursing forever through Next, and conversion hands
            // back the same instance.
            Assert.True(node.ToValidate().IsValid);
            Assert.Same(node, node.ToConvertValue<Node>());
            Assert.Equal("不能为空", new Node().ToValidate().Validators.Single(m => m.Field == "Count").ErrorMessage);
        }

        [Theory]
        [InlineData("400638133393", "1")]
        [InlineData("629104150021", "3")]
        [InlineData("000000000000", "0")]
        public void CheckDigitsFollowEan(string code, string digit)
        {
            // Trace for 400638133393: the digits in odd places give 4+0+3+1+3+9 = 20, the digits
            // in even places give (0+6+8+3+3+3) x 3 = 69, the total is 89, and (10 - 89 mod 10)
            // mod 10 = 1. All zeros give (10 - 0) mod 10 = 0.
            Assert.Equal(digit, code.ComputeCheckCode());
            Assert.True((code + digit).VerifyCheckCode());
            Assert.False((code + ((int.Parse(digit) + 1) % 10)).VerifyCheckCode());
        }

        [Theory]
        [InlineData(CharacterType.Simple, "ab12", "a-b")]
        [InlineData(CharacterType.Email, "a.b@c.com", "a@b")]
        [InlineData(CharacterType.Email, "a.b@c.com", "a.b@c.com x")]
        [InlineData(CharacterType.Period, "9:00-12:00,13:00-18:00", "9:00-18:00 x")]
        [InlineData(CharacterType.Number, "123", "12a")]
        [InlineData(CharacterType.PostCode, "200000", "2000")]
        [InlineData(CharacterType.Code39, "A-1.5 %", "A#1")]
        [InlineData(CharacterType.Code128, "订单(1)/A_2", "a;b")]
        [InlineData(CharacterType.Complex, "a b", "a,b")]
        public void CharacterRulesPassGoodValuesAndNameBadOnes(CharacterType type, string good, string bad)
        {
            // An empty message means the value passes, and any non-empty message names the
            // failure.
            Assert.Equal("", StringUtil.GetValidateMessage(type, good));
            Assert.NotEqual("", StringUtil.GetValidateMessage(type, bad));
        }

        [Fact]
        public void StringCleaningMasksAndStripsInjection()
        {
            // The 11-character phone number keeps its first 2 and last 3 characters around 6
            // stars. Four characters keep only the first one, and null gives a single star.
            Assert.Equal("13******678", StringUtil.ReplaceWithStar("13812345678"));
            Assert.Equal("a***", StringUtil.ReplaceWithStar("abcd"));
            Assert.Equal("*", StringUtil.ReplaceWithStar(null));
            // Both quotes and the -- are removed while the spaces around them stay, which leaves
            // the two trailing spaces.
            Assert.Equal("select * from t where a = 1  ", StringUtil.ReplaceSQLInject("select * from t where a = '1' -- "));
            Assert.Equal("ab-c_d", StringUtil.ReplaceSpecialCharacter("a<b>-c_d;"));
            Assert.Equal("&lt;b&gt;", StringUtil.ReplaceXSSInject("<b>"));
            Assert.Equal("select a from t where x = 1 AND y = 2", StringUtil.ProcessSQL("select a from t where x = 1 WHERE y = 2"));
        }

        [Fact]
        public void ConversionsFallBackInsteadOfThrowing()
        {
            Assert.Equal(0, DataConver.GetInt("x"));
            Assert.Null(DataConver.GetDateTime("no date"));
            Assert.Equal(7, DataConver.TryInt32("", 7));
            Assert.Equal(2.5m, DataConver.TryDecimal("2.5", 9));
            Assert.Equal(9L, DataConver.TryInt64("1e", 9));
            Assert.Equal("", DataConver.GetString(null));
        }

        [Fact]
        public void ReTryCallsAgainUntilSuccessOrGivesTheLastError()
        {
            int calls = 0;
            // The first call throws because calls is then 1. The second returns 3 x 2 = 6, and the
            // last argument allows 3 attempts.
            Assert.Equal(6, ReTryTools.ReTry<int, int>(x => ++calls < 2 ? throw new InvalidOperationException("once") : x * 2, 3, 3));
            Assert.Equal(2, calls);
            calls = 0;
            // With 2 attempts allowed, both fail and the second attempt's exception is the one
            // rethrown.
            Assert.Equal("fail 2", Assert.Throws<InvalidOperationException>(() => ReTryTools.ReTry<int, int>(x => throw new InvalidOperationException("fail " + ++calls), 1, 2)).Message);
        }

        [Fact]
        public void CurlParserReadsUrlHeadersAndBody()
        {
            // The continuations end in backslash CR LF. --data-raw makes the method "post", the
            // Connection header is dropped, and --compressed adds nothing.
            var r = AllevikCurlParser.Parser("curl 'http://127.0.0.1/api/x?a=1' \\\r\n  -H 'Content-Type: application/json' \\\r\n  -H 'Connection: keep-alive' \\\r\n  --data-raw '{\"a\":1}' \\\r\n  --compressed");
            Assert.Equal("http://127.0.0.1/api/x?a=1", r.Url);
            Assert.Equal("post", r.Method);
            Assert.Equal("application/json", r.Headers["Content-Type"]);
            Assert.False(r.Headers.ContainsKey("Connection"));
            Assert.Equal("{\"a\":1}", r.Body);
            // With -X, the method is kept as written in upper case, and no data leaves Body null.
            r = AllevikCurlParser.Parser("curl -X GET \"http://127.0.0.1/b\" -H \"Accept: */*\"");
            Assert.Equal("GET", r.Method);
            Assert.Equal("http://127.0.0.1/b", r.Url);
            Assert.Null(r.Body);
            // Continuations that end in LF alone, and a body right after the URL.
            r = AllevikCurlParser.Parser("curl 'http://127.0.0.1/c' \\\n  -H 'Accept: */*' \\\n  --data 'x=1'");
            Assert.Equal("http://127.0.0.1/c", r.Url);
            Assert.Equal("*/*", r.Headers["Accept"]);
            Assert.Equal("x=1", r.Body);
            r = AllevikCurlParser.Parser("curl 'http://127.0.0.1/d' --data-raw 'y=2'");
            Assert.Equal("http://127.0.0.1/d", r.Url);
            Assert.Equal("post", r.Method);
            Assert.Equal("y=2", r.Body);
        }

        [Fact]
        public void WebClientExGivesUpAfterItsTimeout()
        {
            // Port 0 lets the OS choose a free port. The listener queues connections but never
            // accepts or answers them, so the request can only end by timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var client = new WebClientEx { TimeOut = 500 };
                var started = DateTime.Now;
                var ex = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/"));
                Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
                // Five seconds is a loose bound on a 500 ms timeout, showing that the client does
                // not fall back to a far longer wait.
                Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(5));
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
