using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// Every member is a string, including the ids, so comparisons between them are text
    /// comparisons. SYSID is spelled without the underscore that SYS_ID uses in DTO_PAGE_VALIDATE,
    /// so mapping between the two needs explicit care.
    /// </summary>
    [DataContract, Serializable]
    public class DTO_PAGE_ACTION
    {
        /// <summary>
        /// SYSID
        /// </summary>
        [DataMember]
        public string SYSID { get; set; }
        /// <summary>
        /// MENU_ID
        /// </summary>
        [DataMember]
        public string MENU_ID { get; set; }
        /// <summary>
        /// FUNCTION_ID
        /// </summary>
        [DataMember]
        public string FUNCTION_ID { get; set; }
        /// <summary>
        /// CONTROLLER_NAME
        /// </summary>
        [DataMember]
        public string CONTROLLER_NAME { get; set; }
        /// <summary>
        /// VIEW
        /// </summary>
        [DataMember]
        public string VIEW { get; set; }
        /// <summary>
        /// DEFAULT_URL
        /// </summary>
        [DataMember]
        public string DEFAULT_URL { get; set; }
        /// <summary>
        /// PAGE_NAME
        /// </summary>
        [DataMember]
        public string PAGE_NAME { get; set; }
        /// <summary>
        /// ACTION_NAME
        /// </summary>
        [DataMember]
        public string ACTION_NAME { get; set; }
    }
}
