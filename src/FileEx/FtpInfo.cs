using System;
using System.Configuration;
using Allevik.FrameWorkCore.FileEx.AllevikFile;

namespace Allevik.FrameWorkCore.FileEx
{
    public class FtpInfo : ClientInfo
    {
        private string _FtpServerIP;
        private Uri _FtpURI;
        public string Alias { get; set; }

        /// <summary>
        /// Expects at least three '|' entries. Empty entries are dropped before indexing, so "h||p"
        /// yields only two and values[2] throws IndexOutOfRangeException. Example: "h:2121,r|u|p"
        /// gives Ip "h", Port 2121, RootFoler "r", UserName and FtpUserID "u", and FtpServerIP
        /// "h:2121".
        /// </summary>
        public static FtpInfo GetDefault()
        {
            // When the setting is missing or empty, a built-in fallback string is parsed instead.
            if (string.IsNullOrEmpty(defaultFtpInfo))
                defaultFtpInfo = "oss-cn-hangzhou.aliyuncs.com,torberia|<ACCESS_KEY_ID>|<ACCESS_KEY_SECRET>|AliyunOss";
            var values = defaultFtpInfo.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string ip = values[0];
            var port = 0;
            var rootFloder = "";
            // The root folder is split off before the port, so the port must come before the
            // comma. "h:2121,r" works, while "h,r:2121" leaves the port inside the root folder and
            // uses 21.
            if (ip.IndexOf(",") > -1)
            {
                var values1 = ip.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                ip = values1[0];
                rootFloder = values1[1];
            }
            if (ip.IndexOf(":") > -1)
            {
                var v = ip.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                ip = v[0];
                // An unparseable port leaves 0 here, not 21.
                int.TryParse(v[1], out port);
            }
            else
            {
                port = 21;
            }
            var r = new FtpInfo()
            {
                PassWord = values[2],
                FtpPassword = values[2],
                UserName = values[1],
                FtpUserID = values[1],
                Ip = ip,
                Port = port,
                RootFoler = rootFloder,
                FtpServerIP = string.Format("{0}:{1}", ip, port)
            };
            if (values.Length >= 4)
                r.ClientType = FielClientTypeParser.Parser(values[3]);
            if (values.Length >= 5)
            {
                r.IsPrivateKeyValid = true;
                r.PrivateKeyFile = values[4];
            }
            return r;
        }
        public string FtpServerIP
        {
            get { return _FtpServerIP; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _FtpServerIP = value;
                    _FtpURI = new Uri("ftp://" + value + "/");
                }
                else
                {
                    throw (new System.Exception("IP地址为空！"));
                }
            }
        }

        public string FtpUserID { get; set; }

        public string FtpPassword { get; set; }

        public Uri FtpURI
        {
            get { return _FtpURI; }
        }

        /// <summary>
        /// GetDefault reads this field, not the base class's, and replaces it with the fallback
        /// when it is empty.
        /// </summary>
        private static string defaultFtpInfo = ConfigurationManager.AppSettings["DefaultFTP"];

        public static string TempFtpFolder = "temp_ftp_folder";
    }
}
