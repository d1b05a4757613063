namespace Allevik.FrameWorkCore.EmailEx
{
    /// <summary>
    /// 邮件配置，读自配置文件的MailConfig节点
    /// </summary>
    public class MailConfig
    {
        /// <summary>
        /// 发件人
        /// </summary>
        public string From { get; set; }
        /// <summary>
        /// Smtp端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 邮箱密码
        /// </summary>
        public string Pwd { get; set; }
        /// <summary>
        /// Smtp
        /// </summary>
        public string Smtp { get; set; }
        /// <summary>
        /// 未指定收件人时的默认收件人（错误通知）
        /// </summary>
        public string TopErrorTo { get; set; }
        /// <summary>
        /// 是否启用Ssl
        /// </summary>
        public bool UseSsl { get; set; }
    }
}
