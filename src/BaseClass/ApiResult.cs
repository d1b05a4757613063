/*
 * Defines the response envelopes returned to callers. ApiBaseResult holds the status fields, and
 * its resultCode uses -1 as an "unset" marker, falling back to flag when it is unset. Both
 * ApiResult constructors stamp each new result with LogEx's transaction id and a token, falling
 * back to the user session id when UserContext has no token. ApiPageResult wraps a list and its
 * search parameters into a PageOf page and sets flag from the code it is given.
 */
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.BaseClass
{
    public class ApiBaseResult
    {
        /// <summary>
        /// -1 means "not set". Any other assigned value is returned as is, whatever flag says.
        /// </summary>
        private int _resultCode = -1;

        [DataMember]
        public int resultCode
        {
            get
            {
                if (this._resultCode != -1)
                {
                    return this._resultCode;
                }
                else
                {
                    // For example, with no explicit code and flag = true, the getter returns
                    // (int)ResultCode.Success, and it switches to Fail if flag later becomes
                    // false.
                    return this.flag ? (int)ResultCode.Success : (int)ResultCode.Fail;
                }
            }
            set
            {
                this._resultCode = value;
            }
        }
        [DataMember]
        public bool flag { get; set; }

        [DataMember]
        public String msgCode { get; set; }

        [DataMember]
        public String msg { get; set; }

        [DataMember]
        public string token { get; set; }

        [DataMember]
        public string ttid { get; set; }

        [DataMember]
        public string domain { get; set; }

        [DataMember]
        public string transactionId { get; set; }
    }

    /// <summary>
    /// 统一返回结果
    /// </summary>
    public class ApiResult : ApiBaseResult
    {
        public ApiResult() : base()
        {
            // Resetting to -1 keeps resultCode tied to flag until a caller assigns a real code.
            this.resultCode = -1;            
            this.transactionId = LogEx.GetTransactionId();
            var token = UserContext.GetToken();
            if (string.IsNullOrEmpty(token))
            {
                token = UserContext.GetUserSessionID();
            }
            this.token = token;
        }

        [DataMember]
        public object data { get; set; }

    }

    public class ApiResult<T> : ApiBaseResult
    {
        public ApiResult() : base()
        {
            this.resultCode = -1;
            var token = UserContext.GetToken();
            if (string.IsNullOrEmpty(token))
            {
                token = UserContext.GetUserSessionID();
            }
            this.token = token;
            this.transactionId = LogEx.GetTransactionId();
        }

        [DataMember]
        public T data { get; set; }
    }

    /// <summary>
    /// The implicit base constructor runs first, so token and transactionId are already filled
    /// before this body sets the code, page and message.
    /// </summary>
    public class ApiPageResult<T> : ApiResult<PageOf<T>>
    {
        public ApiPageResult(ResultCode resultCode, List<T> list, SearchParameters searchParameters, string message = "")
        {
            // An explicit code replaces the -1 marker, so resultCode stays at this value even if
            // flag is changed later. Only ResultCode.Success sets flag to true.
            this.resultCode = (int)resultCode;
            this.data =new PageOf<T>(list, searchParameters);
            if (resultCode == ResultCode.Success)
            {
                this.flag = true;
            }
            else
            {
                this.flag = false;
            }
            this.msg = message;
        }
    }
}
