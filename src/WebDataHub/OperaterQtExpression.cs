/*
 * Expression type that carries an operator symbol in Operater and passes the request context to
 * FuncQtExpression. Compute switches on the symbols +, -, * and /.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class OperaterQtExpression : FuncQtExpression
    {
        public OperaterQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(currentRequest, orgExperession, requests, varDic)
        {
        }
        public string Operater { get; set; }
        public override string Compute()
        {
            switch (Operater) 
            { 
                case "+":
                    break;
                case "-":
                    break;
                case "*":
                    break;
                case "/":
                    break;                   
            }
            return null;
        }
    }
}
