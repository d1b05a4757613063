using System;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class MD5QtExpression
    {
        /// <summary>
        /// No inverse exists; EncryptQtExpression.Compute logs the exception and returns "".
        /// </summary>
        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            throw new NotSupportedException("md5摘要不可解密");
        }
    }
}
