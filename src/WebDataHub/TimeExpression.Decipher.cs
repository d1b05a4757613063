using System;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class TimeExpression
    {
        /// <summary>
        /// No inverse exists; EncryptQtExpression.Compute logs the exception and returns "".
        /// </summary>
        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            throw new NotSupportedException("now()没有解密");
        }
    }
}
