using System;

namespace Allevik.FrameWorkCore.Protocol.RpcProtocol
{
    /// <summary>
    /// Request/Response of the basic class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class BasicArgs<T>
    {
        /// <summary>
        /// Shared by requests and responses. The one- to three-letter property names are what gets
        /// serialized.
        /// </summary>
        string checkSum;

        T _value;

        /// <summary>
        /// Only a flag: this class neither encrypts nor decrypts v.
        /// </summary>
        bool isCiphertext;

        string routerUri;

        string language;

        /// <summary>
        /// CheckSum check data integrity
        /// </summary>
        public string cs { get => checkSum; set => checkSum = value; }

        /// <summary>
        /// Value data exchange of parameters or return value
        /// </summary>
        public T v { get => _value; set => _value = value; }

        /// <summary>
        /// 加密
        /// </summary>
        public bool icp { get => isCiphertext; set => isCiphertext = value; }

        /// <summary>
        /// 目标Url
        /// </summary>
        public string uri { get => routerUri; set => routerUri = value; }

        /// <summary>
        /// 语言
        /// </summary>
        public string lg { get => language; set => language = value; }

       
    }
}
