namespace Allevik.FrameWorkCore.Protocol.RpcProtocol
{
    /// <summary>
    /// 服务返回的状态码（Result.c）
    /// </summary>
    public class StatusCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public static readonly StatusCode OK = new StatusCode(200);

        private StatusCode(int code)
        {
            this.code = code;
        }

        /// <summary>
        /// 状态码值
        /// </summary>
        public int code { get; }
    }
}
