/*
 * Base for expression nodes. It holds the current request, the request group, the original
 * expression text, the argument text derived from it and the variable dictionary, and leaves the
 * computation to Compute.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public abstract class FuncQtExpression : IQtExpression
    {
        private Dictionary<string, object> _varDic;
        private RequestContext _currentRequest;
        /// <summary>
        /// Argument text that derived constructors cut out of the original expression, such as the
        /// part inside the brackets.
        /// </summary>
        private string _OptExperession;
        private string _orgExperession;
        private RequestCollenction _requests;
        public FuncQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic)
        {
            this._currentRequest = currentRequest;
            this._orgExperession = orgExperession;
            this._requests = requests;
            this._varDic = varDic;
        }
        public Dictionary<string, object> VarDic { set { _varDic = value; } get { return _varDic; } }
        public RequestContext CurrentRequest { set { this._currentRequest = value; } get { return _currentRequest; } } 
        public string OptExperession { set { this._OptExperession = value; } get { return _OptExperession; } }
        public string OrgExperession { set { this._orgExperession = value; } get { return _orgExperession; } }
        public RequestCollenction Requests
        {
            set { this._requests = value; }
            get { return this._requests; }
        }
        /// <summary>
        /// Lower-case entry point that only forwards to Compute.
        /// </summary>
        public string compute()
        {
            return Compute();
        }
        public abstract string Compute();
    }
}
