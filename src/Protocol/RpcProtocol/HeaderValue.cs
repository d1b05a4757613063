using System;

namespace Allevik.FrameworkNetCore.Protocol.RpcProtocol
{
    /// <summary>
    /// 请求头的值（Args.Headers 的值类型）
    /// </summary>
    [Serializable]
    public class HeaderValue
    {
    }
}
