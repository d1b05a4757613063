/*
 * Produces the Base64 form of an MD5 digest of the expression text, using the text encoding named
 * by the first argument.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.Log;
namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class MD5Base64QtExpression : EncryptQtExpression
    {
        public MD5Base64QtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            // For "md5base64(x)" the inner text starts at index 10 and ends before the closing
            // bracket, giving "x". In the other mode it starts after the first "(".
            int cstr = "md5base64(".Length;
            if (!encrypt)
                cstr = this.OrgExperession.IndexOf('(') + 1;
            OptExperession = this.OrgExperession.Substring(cstr, OrgExperession.Length - cstr - ")".Length);
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            // An empty v2 makes MD5encrypt return null, and Convert.ToBase64String then throws
            // ArgumentNullException.
            Encoding entype = Encoding.GetEncoding(ciphertext.v1[0]);
            var entoken = MD5QtExpression.MD5encrypt(ciphertext.v2, entype);
            string Temtoken = Convert.ToBase64String(entoken);
            return Temtoken;
        }
    }
}
