using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 异常级别序列化对象
    /// </summary>
    [DataContract]
    public enum ExceptionLevel
    {
        /// <summary>
        /// 业务级异常
        /// </summary>
        [EnumMember]
        Business = 1,
        /// <summary>
        /// 未处理异常
        /// </summary>
        [EnumMember]
        UnHandel = 2
    }
}
