/*
 * Holds one audited change: a header with its per-field lines, which Tool.SaveAuditData writes
 * header first, then lines.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Audit.Model
{
    /// <summary>
    /// 审计头（表 AuditData，见 AuditTables.mysql.sql）
    /// </summary>
    public class AuditData
    {
        public AuditData()
        {
            // Starts Properties as an empty list, because SaveAuditData enumerates it without a
            // null check.
            Properties = new List<AuditDataLine>();
        }

        public string AuditId { get; set; }
        public string Ttid { get; set; }
        public string SysId { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// 主键值（多个用逗号分隔），存入列 PrimaryKey
        /// </summary>
        public string PrimarkKey { get; set; }
        public string TransactionId { get; set; }
        public string StateName { get; set; }
        /// <summary>
        /// Written to the database as 1 or 0.
        /// </summary>
        public bool IsSql { get; set; }
        public string Sql { get; set; }
        public string UserId { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<AuditDataLine> Properties { get; set; }
    }

    /// <summary>
    /// 审计行（表 AuditDataLine）：一个字段的新旧值
    /// </summary>
    public class AuditDataLine
    {
        public string AuditId { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// Both values are stored as already-formatted text.
        /// </summary>
        public string NewValueFormatted { get; set; }
        public string OldValueFormatted { get; set; }
    }
}
