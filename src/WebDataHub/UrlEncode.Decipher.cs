namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class UrlEncode
    {
        protected override string DoDecipher(Utility.ComboxClass<string[], string> deciphertext)
        {
            // The inverse of DoEncrypt: null or empty input returns an empty string.
            if (deciphertext == null || string.IsNullOrEmpty(deciphertext.v2))
                return "";
            return System.Web.HttpUtility.UrlDecode(deciphertext.v2);
        }
    }
}
