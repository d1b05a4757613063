using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Protocol.RpcProtocol
{
    /// <summary>
    /// RPC request envelope. The short property names are the serialized field names, so renaming
    /// one changes the wire format.
    /// </summary>
    public class Args<A> : BasicArgs<A>
    {
        string methodName;

        string methodVersion;

        string clientType;

        string clientVersion;

        string requestId;
        
        string _token;

        Dictionary<string, Allevik.FrameworkNetCore.Protocol.RpcProtocol.HeaderValue> headers;

        /// <summary>
        /// MethodName method name
        /// </summary>
        public string m { get => methodName; set => methodName = value; }

        /// <summary>
        /// MethodVersion method version
        /// </summary>
        public string mv { get => methodVersion; set => methodVersion = value; }

        /// <summary>
        /// ClientType client type
        /// </summary>
        public string ct { get => clientType; set => clientType = value; }

        /// <summary>
        /// ClientVersion client version
        /// </summary>
        public string cv { get => clientVersion; set => clientVersion = value; }

        /// <summary>
        /// RequestId express client unique index of the request
        /// </summary>
        public string rid { get => requestId; set => requestId = value; }

        /// <summary>
        /// 令牌,开放平台权限校验，access token
        /// </summary>
        public string tk { get => _token; set => _token = value; }

        /// <summary>
        /// Not initialised, so it is null until a caller assigns it.
        /// </summary>
        public Dictionary<string, Allevik.FrameworkNetCore.Protocol.RpcProtocol.HeaderValue> Headers { get => headers; set => headers = value; }
    }
}
