namespace Allevik.FrameWorkCore.Protocol.RpcProtocol
{
    /// <summary>
    /// 返回结果类
    /// </summary>
    /// <typeparam name="R"></typeparam>
    public class Result<R> : BasicArgs<R>
    {
        /// <summary>
        /// Result derives from BasicArgs, not Args, so its rid is its own response id and it
        /// carries no method, client or token fields.
        /// </summary>
        string responseId;//响应ID
        int code;//返回代码
        string codeMsg;//返回消息内容
        string[] _msgParam;

        /// <summary>
        /// ResponseId
        /// </summary>
        public string rid { get => responseId; set => responseId = value; }

        /// <summary>
        /// Code connote the  process result of the service request
        /// 0,success; 1,fail ,other code is defined by the client and the server
        /// </summary>
        public int c
        {
            // No validation, so any int passes through, including codes other than 0 and 1.
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Msg The message connote the process result of the service request
        /// </summary>
        public string msg { get => codeMsg; set => codeMsg = value; }

        /// <summary>
        /// MsgParam 消息参数值
        /// </summary>
        public string[] MsgParam { get => _msgParam; set => _msgParam = value; }
    }
}
