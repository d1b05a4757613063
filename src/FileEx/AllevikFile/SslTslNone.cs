/*
 * Selects no secure layer, Ssl or Tsl, with None at zero.
 */
namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public enum SslTslNone
    {
        None = 0,
        Ssl = 1,
        Tsl = 2
    }
}
