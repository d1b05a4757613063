using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// Property names keep the upper-case column spelling, and that is the name they get when
    /// serialized. TemplateSetDetailList starts as null, not as an empty list, so any code reading
    /// it must check for null before iterating.
    /// </summary>
    [DataContract, Serializable]
    public class TemplateSet
    {
        /// <summary>
        /// TEMPLATE_SET_ID
        /// </summary>
        [DataMember]
        public string TEMPLATE_SET_ID { get; set; }
        /// <summary>
        /// SYS_NAME
        /// </summary>
        [DataMember]
        public string SYS_NAME { get; set; }
        /// <summary>
        /// DOMAIN_NAME
        /// </summary>
        [DataMember]
        public string DOMAIN_NAME { get; set; }
        /// <summary>
        /// MODULE_NAME
        /// </summary>
        [DataMember]
        public string MODULE_NAME { get; set; }
        /// <summary>
        /// TYPE_PSC
        /// </summary>
        [DataMember]
        public string TYPE_PSC { get; set; }
        /// <summary>
        /// IS_ACTIVE
        /// </summary>
        [DataMember]
        public string IS_ACTIVE { get; set; }
        /// <summary>
        /// TemplateSetDetail
        /// </summary>
        [DataMember]
        public List<TemplateSetDetail> TemplateSetDetailList { get; set; }
        /// <summary>
        /// FILE_NAME
        /// </summary>
        [DataMember]
        public string FILE_NAME { get; set; }
        /// <summary>
        /// SYS_MODULE_VALUE
        /// </summary>
        [DataMember]
        public string SYS_MODULE_VALUE { get; set; }

    }
}
