/*
 * Holds the settings of one export request: the calling action, view and type name, who asked and
 * when, the search criteria, and whether detail rows go out too. For report-style exports it also
 * carries the report name, its SQL text and where clause, a parameter list split on '|', the
 * report type, and the search conditions.
 */
using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 上传前端，xls
    /// </summary>
    [Serializable]
    public class ExportDataDTO
    {
        /// <summary>
        /// ActionName and ViewName carry no [DataMember], unlike TypeName and the properties around
        /// them.
        /// </summary>
        public string ActionName { get; set; }

        [DataMember]
        public string TypeName { get; set; }
        [DataMember]
        public string CreateBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }

        public string ViewName { get; set; }

        /// <summary>
        /// Search criteria for the export, typed by the dynamic search model.
        /// </summary>
        [DataMember]
        public SearchParameters SearchParameters { get; set; }

        /// <summary>
        /// When true, detail rows are asked for as well as the main rows.
        /// </summary>
        [DataMember]
        public bool NeedExportDetail { get; set; }

        /// <summary>
        /// 是否是盘点查询报表
        /// </summary>
        public string IsView { get; set; }

        /// <summary>
        /// 报表名称
        /// </summary>
        public string RptName { get; set; }

        /// <summary>
        /// Sql确定了报表的查询语句
        /// </summary>
        public string SqlText { get; set; }

        /// <summary>
        /// Sql确定了查询的where条件
        /// </summary>  
        public string SqlWhere { get; set; }

        /// <summary>
        /// 参数清单，使用|分割参数
        /// </summary>
        public string ViewPara { get; set; }
        /// <summary>
        /// 盘点查询语句属于哪种类型（库存余额，分产品余额，月报表、日报表）
        /// </summary>
        public string ViewType { get; set; }

        /// <summary>
        /// 查询的条件，超出1240，从后续字段开始找
        /// </summary>
        public string SearchItem { get; set; }

        /// <summary>
        /// 字段扩展，预留字段
        /// </summary>
        public string Udf1 { get; set; }
        /// <summary>
        /// Second reserved extension string, paired with Udf1.
        /// </summary>
        public string Udf2 { get; set; }
    }
}
