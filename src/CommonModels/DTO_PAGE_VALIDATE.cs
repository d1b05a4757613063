using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// CREATED_DATE and START_DATE are non-nullable DateTime, so an unset value reads as
    /// DateTime.MinValue rather than null. Callers cannot tell an unset date from that value.
    /// </summary>
    [DataContract, Serializable]
    public class DTO_PAGE_VALIDATE
    {
        /// <summary>
        /// GUID
        /// </summary>
        [DataMember]
        public string GUID { get; set; }
        /// <summary>
        /// SYS_ID
        /// </summary>
        [DataMember]
        public string SYS_ID { get; set; }
        /// <summary>
        /// CONTROLLER_NAME
        /// </summary>
        [DataMember]
        public string CONTROLLER_NAME { get; set; }
        /// <summary>
        /// ACTION_NAME
        /// </summary>
        [DataMember]
        public string ACTION_NAME { get; set; }
        /// <summary>
        /// CREATED_DATE
        /// </summary>
        [DataMember]
        public DateTime CREATED_DATE { get; set; }
        /// <summary>
        /// START_DATE
        /// </summary>
        [DataMember]
        public DateTime START_DATE { get; set; }
    }
}
