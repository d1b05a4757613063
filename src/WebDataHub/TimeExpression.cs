/*
 * Produces today's local date, shifted by a day count, in yyyy-MM-dd form.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.Log;
namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class TimeExpression : EncryptQtExpression
    {
        public TimeExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            int cstr = "now(".Length;
            // For "now(3)" the inner text is Substring(4, 1) = "3"; the encrypt flag does not
            // change the prefix.
            OptExperession = this.OrgExperession.Substring(cstr, OrgExperession.Length - cstr - ")".Length);
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            DateTime nowTime = DateTime.Now;
            int index = 0;
            // An empty or non-numeric count leaves index at 0, so the result is today's date; "-1"
            // gives the previous day.
            if (string.IsNullOrEmpty(ciphertext.v2)) index = 0;
            else
                int.TryParse(ciphertext.v2, out index);
            return nowTime.AddDays(index).ToString("yyyy-MM-dd");

        }
    }
}
