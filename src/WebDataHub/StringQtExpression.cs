/*
 * Expression type whose constructor passes the request, expression text, request group and
 * variables straight to FuncQtExpression.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class StringQtExpression : FuncQtExpression
    {
        public StringQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(currentRequest, orgExperession, requests, varDic)
        {
        }
    }
}
