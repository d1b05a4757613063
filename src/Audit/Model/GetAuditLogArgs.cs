/*
 * Carries an audit-log query and its paged answer. GetAuditLogArgs holds the search parameters
 * plus a system id and database name, and is marked for data-contract serialization.
 * GetAuditLogResult pairs a PageInfo with GetAuditLogDto rows, each giving a table, key, state,
 * user, time and one property's old and new values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;

namespace Allevik.FrameWorkCore.Audit.Model
{
    [Serializable]
    [DataContract]
    public class GetAuditLogArgs
    {
        /// <summary>
        /// Setting SearchParameters here lets a newly built args object be filled without a null
        /// check. Data-contract deserialization does not run constructors, so after deserializing
        /// it is null unless the payload supplies it.
        /// </summary>
        public GetAuditLogArgs()
        {
            SearchParameters = new SearchParameters();
        }

        [DataMember]
        public SearchParameters SearchParameters { get; set; }

        [DataMember]
        public string SysId { get; set; }

        [DataMember]
        public string DbName { get; set; }
    }
    public class GetAuditLogResult
    {
        public PageInfo Page { get; set; }
        public List<GetAuditLogDto> ListValue { get; set; }
    }
    public class GetAuditLogDto
    {
        public string AuditId { get; set; }
        public string Ttid { get; set; }
        public string SysId { get; set; }
        public string TableName { get; set; }
        public string PrimaryKey { get; set; }
        public string TransactionId { get; set; }
        public string StateName { get; set; }
        public int IsSql { get; set; }
        public string Sql { get; set; }
        public string UserId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string PropertyName { get; set; }
        public string NewValueFormatted { get; set; }
        public string OldValueFormatted { get; set; }
    }
}
