using System;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class MD5Base64QtExpression
    {
        /// <summary>
        /// No inverse exists; EncryptQtExpression.Compute logs the exception and returns "".
        /// </summary>
        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            throw new NotSupportedException("md5base64摘要不可解密");
        }
    }
}
