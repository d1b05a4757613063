/*
 * One audit configuration row per table field: the system, database, table and field, with value 1
 * marking key and audited columns.
 */
namespace Allevik.FrameWorkCore.Audit.Model
{
    /// <summary>
    /// 审计配置（SCMAuditService/GetAuditConfig 的返回行）：一张表一个字段一行
    /// </summary>
    public class AuditConfigResult
    {
        public string SysId { get; set; }
        public string DbName { get; set; }
        public string TableName { get; set; }
        public string FieldName { get; set; }
        /// <summary>
        /// 1: 主键列
        /// </summary>
        public int IsPrimaryKey { get; set; }
        /// <summary>
        /// 1: 审计列
        /// </summary>
        public int IsAudit { get; set; }
    }
}
