/*
 * Maps the SslTslNone setting to FluentFTP's encryption mode: Ssl becomes implicit TLS, Tsl
 * explicit TLS, and None or any unlisted value turns encryption off.
 */
namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
   public class FtpEncryptionModeParser
    {
        public static FluentFTP.FtpEncryptionMode Parser(SslTslNone s)
        {
            switch(s)
            {
                case SslTslNone.None:
                    return FluentFTP.FtpEncryptionMode.None;
                case SslTslNone.Ssl:
                    return FluentFTP.FtpEncryptionMode.Implicit;
                case SslTslNone.Tsl:
                    return FluentFTP.FtpEncryptionMode.Explicit;
                default:
                    return FluentFTP.FtpEncryptionMode.None;
            }
        }
    }
}
