/*
 * Sends mail through SendEmailEx to a local SMTP sink and checks the stored message text. Received
 * polls the sink's maildir for a file that contains a unique token, so each test tags its
 * addresses or subject with a fresh 8-character id and then asserts on that file's headers and
 * body. SendMailByConfig relies on the configured sender and error address, while SendMailByEntity
 * uses a MailEntity that names its own server and port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Allevik.FrameWorkCore.EmailEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    /// <summary>
    /// SendEmailEx against the SMTP sink of .ci/services.sh (127.0.0.1:2525, maildir /tmp/allevik/mail).
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// The message in the maildir that holds token (the sink files it before it answers; waits at most 5 s).
        /// </summary>
        private static string Received(string token)
        {
            // 50 passes with 100 ms sleeps give the 5-second bound. Each pass rereads every file
            // in new/, so mails left by earlier runs are searched too; only the token tells them
            // apart.
            for (int i = 0; i < 50; i++)
            {
                var hit = Directory.GetFiles("/tmp/allevik/mail/new").Select(File.ReadAllText).FirstOrDefault(t => t.Contains(token));
                if (hit != null) return hit;
                Thread.Sleep(100);
            }
            throw new Exception("no mail with " + token);
        }

        [Fact]
        public void SendMailByConfig()
        {
            // The first 8 hex digits of a Guid make the addresses and the subject unique per run.
            // The subject contains non-ASCII text, so it has to be sent encoded.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8), subject = "导出错误 " + id;
            var file = new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("mail attachment")), "mail.txt");
            Assert.True(new SendEmailEx().SendMail(subject, "<b>正文</b>", $"to1{id}@example.com;to2{id}@example.com",
                new List<Attachment> { file }, $"cc{id}@example.com"));
            string mail = Received("to1" + id);
            Assert.Matches($"(?m)^From: .*allevik@example.com", mail);
            Assert.Matches($"(?m)^To: .*to1{id}@example.com.*to2{id}@example.com", mail);
            Assert.Matches($"(?m)^Cc: .*cc{id}@example.com", mail);
            // Non-ASCII subjects arrive as encoded words. Every base64 utf-8 word is decoded and
            // the results are joined, because a long subject may be split over several words.
            string decoded = string.Concat(Regex.Matches(mail, @"=\?utf-8\?B\?([^?]*)\?=", RegexOptions.IgnoreCase)
                .Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value))));
            Assert.Contains(subject, decoded);
            Assert.Contains("mail.txt", mail);
            // The attachment body is looked for in its base64 form, the encoding it is expected to
            // travel in.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("mail attachment")), mail);

            // No recipient: the mail goes to TopErrorTo.
            Assert.True(new SendEmailEx().SendMail("top " + id, "x"));
            Assert.Contains("X-RcptTo: admin@example.com", Received("top " + id));
        }

        [Fact]
        public void SendMailByEntity()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The entity supplies its own sender, host and port, so this path does not depend on
            // the configured sender.
            var mail = new MailEntity { MailFrom = "sender@example.com", MailSmtp = "127.0.0.1", MailSmtpPort = 2525, MailTo = $"to{id}@example.com", MailTitle = "title", MailContent = "x" };
            Assert.True(new SendEmailEx().SendMail(mail));
            Assert.Matches("(?m)^From: .*sender@example.com", Received("to" + id));
            // A list that ends with its separator leaves an empty entry, which is skipped.
            mail.MailTo = $"last{id}@example.com;";
            mail.MailCC = $"cc{id}@example.com;";
            Assert.True(new SendEmailEx().SendMail(mail));
            Assert.Matches($"(?m)^Cc: .*cc{id}@example.com", Received("last" + id));
            // A failure is logged and answered with false.
            mail.MailSmtpPort = 1;
            // Nothing listens on port 1, so the send fails, and SendMail is expected to return
            // false rather than throw.
            Assert.False(new SendEmailEx().SendMail(mail, 2000));
        }
    }
}
