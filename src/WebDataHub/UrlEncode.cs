/*
 * URL-encodes the text inside "urlencode(...)" with HttpUtility.UrlEncode, which writes spaces as
 * '+'.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class UrlEncode:EncryptQtExpression
    {
        public UrlEncode(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            var cstr = "urlencode(".Length;
            OptExperession = OrgExperession.Substring(cstr, OrgExperession.Length - cstr - ")".Length);
        }

        protected override string DoEncrypt(Utility.ComboxClass<string[], string> ciphertext)
        {
            // A null argument set or empty text gives an empty string.
            if (ciphertext == null || string.IsNullOrEmpty(ciphertext.v2))
                return "";
            return System.Web.HttpUtility.UrlEncode(ciphertext.v2);
        }
    }
}
