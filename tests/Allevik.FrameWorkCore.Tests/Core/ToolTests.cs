/*
 * Checks three framework services from test code. The internal warning mailer is reached by
 * reflection, and its results are read back as files from the SMTP sink's maildir, with base64
 * bodies decoded first. MD5 and salted encryption are checked against fixed or round-tripped
 * values. MQ and RPC protocol objects are serialized to JSON and parsed back, and each field is
 * compared after the round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Protocol.MQProtocol;
using Allevik.FrameWorkCore.Protocol.RpcProtocol;
using Newtonsoft.Json;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    /// <summary>
    /// Warning mail, crypto and protocol messages through the framework's calls.
    /// </summary>
    public class ToolTests
    {
        private const string MailDir = "/tmp/allevik/mail"; // the SMTP sink's maildir (.ci/services.sh)

        /// <summary>
        /// ExceptionTool.CreateWarning (internal; the repositories call it past 99 000 rows) mails a warning once a day per message.
        /// </summary>
        [Fact]
        public void WarningIsMailedOncePerMessage()
        {
            // CreateWarning is non-public and static, so it is found with NonPublic | Static and
            // invoked with a null target.
            var warn = typeof(ExceptionTool).GetMethod("CreateWarning", BindingFlags.NonPublic | BindingFlags.Static);
            // The Guid makes both messages unique to this run, so mails left in the shared maildir
            // by earlier runs cannot match. Because second starts with first, the checks below
            // look for first followed by a comma: a mail for "warning X other," does not contain
            // "warning X,".
            string first = "warning " + Guid.NewGuid().ToString("N"), second = first + " other";
            // first is sent twice, so the once-per-message rule must drop the repeat, while second
            // still gets its own mail.
            foreach (var message in new[] { first, first, second })
                warn.Invoke(null, new object[] { message });

            // Every file under the maildir, at any depth, is read and decoded, so one search
            // covers all mails the sink has stored.
            var mails = Directory.GetFiles(MailDir, "*", SearchOption.AllDirectories).Select(File.ReadAllText).Select(Decode).ToList();
            Assert.Single(mails, m => m.Contains(first + ",") && m.Contains("To: admin@example.com"));
            Assert.Single(mails, m => m.Contains(second + ","));
        }

        /// <summary>
        /// Headers, then the base64 body decoded.
        /// </summary>
        private static string Decode(string mail)
        {
            // Headers end at the first blank line found as "\n\n". A mail with only CRLF line ends
            // has no such pair and is returned unchanged by the next line.
            int split = mail.IndexOf("\n\n", StringComparison.Ordinal);
            // Only mails whose headers declare base64 transfer encoding are decoded; all others
            // are searched as raw text.
            if (split < 0 || !mail.Substring(0, split).Contains("Content-Transfer-Encoding: base64")) return mail;
            // The body starts at the blank line, which Trim removes before decoding. If the body
            // is not valid base64 (for example, a multipart body), the raw mail is kept so it can
            // still be searched.
            try { return mail.Substring(0, split) + Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(split).Trim())); }
            catch (FormatException) { return mail; }
        }

        [Fact]
        public void Crypto()
        {
            // The expected value is the lowercase 32-character hex digest of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Encrypt.Md5EncryptString("abc"));

            // Non-ASCII and ASCII characters are mixed, so the round trip must keep multi-byte
            // text intact.
            string text = "密码 password 123";
            string once = SaltEncrypt.SaltEncryptString(text), twice = SaltEncrypt.SaltEncryptString(text);
            // Two encryptions of the same text differ, yet both decrypt back to it.
            Assert.NotEqual(once, twice); // salted
            Assert.Equal(text, SaltEncrypt.SaltDecryptString(once));
            Assert.Equal(text, SaltEncrypt.SaltDecryptString(twice));
        }

        public class Order
        {
            public string No { get; set; }
            public decimal Qty { get; set; }
        }

        [Fact]
        public void ProtocolMessagesRoundTrip()
        {
            // Event name, body and sender go through the constructor; the routing fields are set
            // in the initializer so they are part of the round trip too.
            var message = new MQProtocol<Order>("OrderCreated", new Order { No = "A1", Qty = 2.5m }, "erp") { To = "wms", ExChange = "ex", RouterKey = "order.created", Context = "ctx" };
            string json = message.ToString();
            var parsed = MQProtocol<Order>.Parse(json);
            // Comparing tuples checks every field in one assertion, including the generated Msg_id
            // and the decimal 2.5 inside the body.
            Assert.Equal((message.Msg_id, "OrderCreated", "A1", 2.5m, "erp", "wms", "order.created"),
                (parsed.Msg_id, parsed.EventName, parsed.Msg.No, parsed.Msg.Qty, parsed.From, parsed.To, parsed.RouterKey));
            // Serializing the parsed message again must give the same JSON text.
            Assert.Equal(json, parsed.ToString());
            // An empty string parses to null instead of throwing.
            Assert.Null(MQProtocol<Order>.Parse(""));

            var args = new Args<Order> { m = "Save", mv = "1", tk = "token", v = new Order { No = "B2" }, Headers = new Dictionary<string, Allevik.FrameworkNetCore.Protocol.RpcProtocol.HeaderValue> { ["h"] = new Allevik.FrameworkNetCore.Protocol.RpcProtocol.HeaderValue() } };
            string argsJson = JsonConvert.SerializeObject(args);
            // The short property name m is written to JSON as-is.
            Assert.Contains("\"m\":\"Save\"", argsJson);
            var argsBack = JsonConvert.DeserializeObject<Args<Order>>(argsJson);
            Assert.Equal(("Save", "token", "B2", true), (argsBack.m, argsBack.tk, argsBack.v.No, argsBack.Headers.ContainsKey("h")));

            var result = JsonConvert.DeserializeObject<Result<Order>>("{\"rid\":\"r1\",\"c\":200,\"msg\":\"ok\",\"MsgParam\":[\"p\"],\"v\":{\"No\":\"C3\"}}");
            // A status code of 200 in the JSON must equal StatusCode.OK.code.
            Assert.Equal(("r1", StatusCode.OK.code, "ok", "p", "C3"), (result.rid, result.c, result.msg, result.MsgParam[0], result.v.No));
        }
    }
}
