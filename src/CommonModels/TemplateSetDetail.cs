using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// These rows sit in TemplateSet.TemplateSetDetailList and carry the same TEMPLATE_SET_ID
    /// field. LINE_ID is a string, so sorting by it is textual: "10" sorts before "2". The flag
    /// fields are text too, not booleans.
    /// </summary>
    [DataContract, Serializable]
    public class TemplateSetDetail
    {
        /// <summary>
        /// GUID
        /// </summary>
        [DataMember]
        public string GUID { get; set; }
        /// <summary>
        /// TEMPLATE_SET_ID
        /// </summary>
        [DataMember]
        public string TEMPLATE_SET_ID { get; set; }
        /// <summary>
        /// LINE_ID
        /// </summary>
        [DataMember]
        public string LINE_ID { get; set; }
        /// <summary>
        /// FIELD_NAME
        /// </summary>
        [DataMember]
        public string FIELD_NAME { get; set; }
        /// <summary>
        /// IS_KEY_FIELD
        /// </summary>
        [DataMember]
        public string IS_KEY_FIELD { get; set; }
        /// <summary>
        /// IS_MUST_INPUT
        /// </summary>
        [DataMember]
        public string IS_MUST_INPUT { get; set; }
        /// <summary>
        /// IS_DISPLAY
        /// </summary>
        [DataMember]
        public string IS_DISPLAY { get; set; }
        /// <summary>
        /// IMPORT_DEFAULT_VALUE
        /// </summary>
        [DataMember]
        public string IMPORT_DEFAULT_VALUE { get; set; }
        /// <summary>
        /// IMPORT_SHEET_NAME
        /// </summary>
        [DataMember]
        public string IMPORT_SHEET_NAME { get; set; }
        /// <summary>
        /// SYS_MODULE_VALUE
        /// </summary>
        [DataMember]
        public string SYS_MODULE_VALUE { get; set; }
    }
}
