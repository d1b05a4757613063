using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 导入列设置：一行对应导入模板中的一个字段（列）。
    /// The flag members (IsImport, IsImportMust, IsImportKeyField, IsImportPrimaryField, IsMultSheet)
    /// hold the text "Y" or "N"; ImportSeqNo gives the column order.
    /// </summary>
    [DataContract, Serializable]
    public class QtImportSetting
    {
        /// <summary>
        /// IMPORT_TEMPLATE_ID,导入模板ID
        /// </summary>
        [DataMember]
        public string ImportTemplateID { get; set; }
        /// <summary>
        /// IMPORT_TYPE,导入类型（主类型名）
        /// </summary>
        [DataMember]
        public string ImportType { get; set; }
        /// <summary>
        /// IMPORT_SUB_TYPE,导入子类型名（字段所属类型）
        /// </summary>
        [DataMember]
        public string ImportSubType { get; set; }
        /// <summary>
        /// IMPORT_SHEET_NAME,sheet名称
        /// </summary>
        [DataMember]
        public string ImportSheetName { get; set; }
        /// <summary>
        /// IMPORT_FIELD_ID,字段（属性）名
        /// </summary>
        [DataMember]
        public string ImportFieldID { get; set; }
        /// <summary>
        /// IMPORT_FIELD_NAME,列标题
        /// </summary>
        [DataMember]
        public string ImportFieldName { get; set; }
        /// <summary>
        /// IS_IMPORT,是否导入
        /// </summary>
        [DataMember]
        public string IsImport { get; set; }
        /// <summary>
        /// IS_IMPORT_MUST,是否必填
        /// </summary>
        [DataMember]
        public string IsImportMust { get; set; }
        /// <summary>
        /// IS_IMPORT_KEY_FIELD,是否关键字段
        /// </summary>
        [DataMember]
        public string IsImportKeyField { get; set; }
        /// <summary>
        /// IS_IMPORT_PRIMARY_FIELD,是否主键字段
        /// </summary>
        [DataMember]
        public string IsImportPrimaryField { get; set; }
        /// <summary>
        /// IS_MULT_SHEET,是否多sheet导入
        /// </summary>
        [DataMember]
        public string IsMultSheet { get; set; }
        /// <summary>
        /// IMPORT_SEQ_NO,排序号
        /// </summary>
        [DataMember]
        public int ImportSeqNo { get; set; }
    }
}
