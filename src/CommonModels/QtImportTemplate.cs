/*
 * Data contract for one import template: its setting and template ids, its name, the import
 * operation and type, and two flags kept as strings, IsSysCreated and IsDefault.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// The summaries mark both ImportSettingID and ImportTemplateID as primary key columns, and the
    /// properties use Pascal case rather than the column names.
    /// </summary>
    [DataContract, Serializable]
    public class QtImportTemplate
    {
        /// <summary>
        /// IMPORT_SETTING_ID,主键
        /// </summary>
        [DataMember]
        public string ImportSettingID { get; set; }
        /// <summary>
        /// IMPORT_TEMPLATE_ID,主键
        /// </summary>
        [DataMember]
        public string ImportTemplateID { get; set; }
        /// <summary>
        /// IMPORT_TEMPLATE_NAME
        /// </summary>
        [DataMember]
        public string ImportTemplateName { get; set; }
        /// <summary>
        /// IMPORT_OPERATION
        /// </summary>
        [DataMember]
        public string ImportOperation { get; set; }
        /// <summary>
        /// IMPORT_TYPE
        /// </summary>
        [DataMember]
        public string ImportType { get; set; }
        /// <summary>
        /// IS_SYS_CREATED
        /// </summary>
        [DataMember]
        public string IsSysCreated { get; set; }
        /// <summary>
        /// IS_DEFAULT
        /// </summary>
        [DataMember]
        public string IsDefault { get; set; }
  }
}
