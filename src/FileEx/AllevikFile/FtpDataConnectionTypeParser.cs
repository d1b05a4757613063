/*
 * Maps text to a FluentFTP data connection type: null or empty gives PASV, and other text goes
 * through a case-sensitive Enum.TryParse, which also accepts numeric strings.
 */
using System;
using System.IO.Compression;


namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class FtpDataConnectionTypeParser
    {
        public static FluentFTP.FtpDataConnectionType Parser(string s)
        {
            if (string.IsNullOrEmpty(s)) return FluentFTP.FtpDataConnectionType.PASV;
            var type = FluentFTP.FtpDataConnectionType.PASV;
            Enum.TryParse<FluentFTP.FtpDataConnectionType>(s, out type);
            return type;
        }
    }
}
