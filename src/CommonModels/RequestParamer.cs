/*
 * Request parameters a screen sends to an interface: a referrer address for testing, a cap on
 * order numbers scanned at once, and the target.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 屏幕接口请求参数
    /// </summary>
    [Serializable]
    [DataContract]
    public class RequestParamer
    {
        /// <summary>
        /// 测试用的地址来源
        /// </summary>
        [DataMember]
        public string UrlReferrer { get; set; }

        /// <summary>
        /// 同时扫描单号控制数量
        /// </summary>
        [DataMember]
        public int Count { get; set; }

        /// <summary>
        /// Target action name; it has no summary.
        /// </summary>
        [DataMember]
        public string ActionName { get; set; }
        /// <summary>
        /// Target controller name; it has no summary.
        /// </summary>
        [DataMember]
        public string Controller { get; set; }
    }
}
