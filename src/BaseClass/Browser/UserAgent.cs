/*
 * Parses a User-Agent string once in the constructor into browser family, major.minor version and
 * operating system text, held as read-only properties.
 */
using UAParser;

namespace Allevik.FrameWorkCore.BaseClass.Browser
{
    /// <summary>
    /// 客户端浏览器信息（由 UAParser 解析 User-Agent）
    /// </summary>
    public class UserAgent
    {
        /// <summary>
        /// One parser built from the default rules is shared by every instance.
        /// </summary>
        private static readonly Parser parser = Parser.GetDefault();

        public UserAgent(string userAgentString)
        {
            ClientInfo info = parser.Parse(userAgentString);
            Browser = info.UA.Family;
            // Major "120" and Minor "0" give "120.0"; null parts leave just ".".
            BrowserVersion = info.UA.Major + "." + info.UA.Minor;
            Platform = info.OS.ToString();
        }

        /// <summary>
        /// 浏览器
        /// </summary>
        public string Browser { get; }

        /// <summary>
        /// 浏览器版本，如 "120.0"
        /// </summary>
        public string BrowserVersion { get; }

        /// <summary>
        /// 操作系统
        /// </summary>
        public string Platform { get; }
    }
}
