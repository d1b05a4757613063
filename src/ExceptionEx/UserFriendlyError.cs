/*
 * Data-contract record holding a hint message, a stack trace and an ExceptionLevel. Each property
 * is serialized through its DataMember attribute.
 */
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    [DataContract]
    public class UserFriendlyError
    {
        [DataMember]
        public string HintMessage { get; set; }
        [DataMember]
        public string HintStackTrace { get; set; }
        [DataMember]
        public ExceptionLevel HintLevel { get; set; }

    }
}
