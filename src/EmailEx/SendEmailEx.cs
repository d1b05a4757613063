/*
 * Sends HTML mail over SMTP. The short SendMail overload reads the first MailConfig node of the
 * framework's XML configuration into a static cache on its first call. It then fills a MailEntity
 * from that cache and passes it to the MailEntity overload. That overload builds the SmtpClient
 * and MailMessage, splits the semicolon-separated To and CC lists, and sends. It reports the
 * outcome as a bool and logs any exception instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Allevik.FrameWorkCore.EmailEx
{
    /// <summary>
    /// 邮件实体类
    /// </summary>
    public class MailEntity
    {
        /// <summary>
        /// Sets the port to 25 and starts with an empty attachment list, so an entity that sets
        /// neither can still be sent.
        /// </summary>
        public MailEntity()
        {
            this.MailSmtpPort = 25;
            this.Files = new List<Attachment>();
        }
        /// <summary>
        /// 发予人
        /// </summary>
        public string MailFrom { get; set; }
        /// <summary>
        /// 邮箱密码
        /// </summary>
        public string MailPwd { get; set; }
        /// <summary>
        /// Smtp
        /// </summary>
        public string MailSmtp { get; set; }
        /// <summary>
        /// Smtp端口  默认25
        /// </summary>
        public int MailSmtpPort { get; set; }

        /// <summary>
        ///是否启用Ssl
        /// </summary>
        public bool UseSsl { get; set; }

        /// <summary>
        /// 收件人地址集合,多个地址用;分割
        /// </summary>
        public string MailTo { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string MailTitle { get; set; }
        /// <summary>
        /// 邮件正文
        /// </summary>
        public string MailContent { get; set; }
        /// <summary>
        /// 抄送人地址集合,多个地址用;分割
        /// </summary>
        public string MailCC { get; set; }
        /// <summary>
        /// 附件
        /// </summary>
        public List<Attachment> Files { get; set; }

    }
    public class SendEmailEx
    {
        /// <summary>
        /// Shared by all instances. It is set only while it is still null, so configuration changes
        /// are not picked up while the process runs.
        /// </summary>
        private static MailConfig mailConfig;
        /// <summary>
        /// 使用配置发送邮件
        /// </summary>
        public bool SendMail(string mailTitle, string mailContent, string mailTo = "", List<Attachment> Files = null, string mailCC = "", int timeOut = 15000)
        {
            if (mailConfig == null)
            {
                // Only the first matching node is read. A missing node, a missing From, Port, Pwd,
                // Smtp or TopErrorTo attribute, or a non-numeric Port throws here, outside any try
                // block, so the exception reaches the caller.
                var nods = AllevikFrameWorkCoreConfig.GetConfigXml().SelectNodes("//MailConfig");
                mailConfig = new MailConfig()
                {
                    From = nods[0].Attributes["From"].Value,
                    Port = int.Parse(nods[0].Attributes["Port"].Value),
                    Pwd = nods[0].Attributes["Pwd"].Value,
                    Smtp = nods[0].Attributes["Smtp"].Value,
                    TopErrorTo = nods[0].Attributes["TopErrorTo"].Value,
                };
                // UseSsl is optional. Only the value "true", in any letter case, turns SSL on; a
                // missing or different value leaves it off.
                if (nods[0].Attributes["UseSsl"] != null && nods[0].Attributes["UseSsl"].Value.ToLower() == "true")
                {
                    mailConfig.UseSsl = true;
                }
                else
                {
                    mailConfig.UseSsl = false;
                }
            }
            // A null or empty mailTo falls back to the configured TopErrorTo address. An empty
            // mailCC adds no copy recipients.
            return SendMail(new MailEntity()
            {
                Files = Files,
                MailContent = mailContent,
                MailTitle = mailTitle,
                MailTo = string.IsNullOrEmpty(mailTo) ? mailConfig.TopErrorTo : mailTo,
                MailCC = mailCC,
                MailFrom = mailConfig.From,
                MailPwd = mailConfig.Pwd,
                MailSmtp = mailConfig.Smtp,
                MailSmtpPort = mailConfig.Port,
                UseSsl = mailConfig.UseSsl
            }, timeOut);
        }
        /// <summary>
        /// 发送邮件
        /// </summary>
        public bool SendMail(MailEntity mailEntity, int timeOut = 15000)
        {
            // Stays false unless Send completes. A bad address, a timeout or an SMTP error
            // therefore gives false instead of an exception.
            bool result = false;
            try
            {
                using (SmtpClient mailClient = new SmtpClient(mailEntity.MailSmtp, mailEntity.MailSmtpPort))
                {
                    mailClient.UseDefaultCredentials = false;
                    // The sender address also serves as the SMTP user name.
                    mailClient.Credentials = new NetworkCredential(mailEntity.MailFrom, mailEntity.MailPwd);
                    mailClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    if (mailEntity.UseSsl)
                    {
                        mailClient.EnableSsl = true;
                    }
                    // The timeout is in milliseconds, so the default of 15000 is 15 seconds.
                    mailClient.Timeout = timeOut;
                    MailMessage mailMessage = new MailMessage();
                    // The display name is the part of the sender before the first @. A sender with
                    // no @ gives index -1, Substring throws, and the method returns false.
                    int index = mailEntity.MailFrom.IndexOf("@", StringComparison.Ordinal);
                    string displayName = mailEntity.MailFrom.Substring(0, index);
                    mailMessage.From = new MailAddress(mailEntity.MailFrom, displayName);
                    mailMessage.Subject = mailEntity.MailTitle;
                    mailMessage.Body = mailEntity.MailContent;
                    // The caller's Attachment objects are added directly. Disposing the message
                    // after a successful send also disposes them, so they cannot be reused
                    // afterwards.
                    if (mailEntity.Files != null && mailEntity.Files.Any())
                    {
                        foreach (Attachment file in mailEntity.Files)
                        {
                            mailMessage.Attachments.Add(file);
                        }
                    }
                    if (mailEntity.MailTo != null && mailEntity.MailTo.Trim() != "")
                    {
                        // "a;b;" splits into three parts, and the empty third part is skipped. A
                        // string with no semicolon is added whole as one address.
                        var strArray = mailEntity.MailTo.Split(';');
                        if (strArray.Length > 1)
                        {
                            for (int i = 0; i < strArray.Length; i++)
                            {
                                if (!string.IsNullOrWhiteSpace(strArray.GetValue(i).ToString()))
                                    mailMessage.To.Add(strArray.GetValue(i).ToString());
                            }
                        }
                        else
                        {
                            if (mailEntity.MailTo != null && mailEntity.MailTo.Trim() != "")
                                mailMessage.To.Add(mailEntity.MailTo);
                        }
                    }
                    // CC uses the same splitting rules as To.
                    if (mailEntity.MailCC != null && mailEntity.MailCC.Trim() != "")
                    {
                        var strArray = mailEntity.MailCC.Split(';');
                        if (strArray.Length > 1)
                        {
                            for (int i = 0; i < strArray.Length; i++)
                            {
                                if (!string.IsNullOrWhiteSpace(strArray.GetValue(i).ToString()))
                                    mailMessage.CC.Add(strArray.GetValue(i).ToString());
                            }
                        }
                        else
                        {
                            if (mailEntity.MailCC != null && mailEntity.MailCC.Trim() != "")
                                mailMessage.CC.Add(mailEntity.MailCC);
                        }
                    }
                    // The body is always sent as UTF-8 HTML, so any < or & in plain-text content
                    // is read as markup.
                    mailMessage.IsBodyHtml = true;
                    mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                    mailClient.Send(mailMessage);


                    mailMessage.Dispose();
                    Log.LogEx.LogInfo("邮件" + mailMessage.Subject + "已发送");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The full body is logged as well, so the text of a mail that was not sent can be
                // found in the log.
                Log.LogEx.LogError(ex);
                Log.LogEx.LogInfo("邮件内容：" + mailEntity.MailContent);
            }
            return result;
        }
    }
}
