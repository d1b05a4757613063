/*
 * Expression type for "sha(" and "d_sha(". The constructor keeps the text inside the brackets.
 */
using System.Collections.Generic;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class SHAQtExpression : EncryptQtExpression
    {
        public SHAQtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            int cstr = "sha(".Length;
            if (!encrypt) cstr = "d_sha(".Length;
            OptExperession = this.OrgExperession.Substring(cstr, OrgExperession.Length - cstr - ")".Length);
        }
        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            // Both directions give the same text: arguments ["a","b"] with text "x" produce
            // "a_b_x".
            return string.Join("_", deciphertext.v1) + "_" + deciphertext.v2;
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            return string.Join("_", ciphertext.v1) + "_" + ciphertext.v2;
        }
    }
}
