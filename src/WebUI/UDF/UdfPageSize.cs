/*
 * Data-contract record of a stored page-size value, kept as a string and keyed by type name, TTID
 * and user ID, with its own ID.
 */
using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// 查询导出方案DTO
    /// </summary>
    [Serializable]
    [DataContract]
    public class UdfPageSize
    {
        [DataMember]
        public string UdfPageSizeID { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string TTID { get; set; }

        [DataMember]
        public string USERID { get; set; }

        [DataMember]
        public string UdfPageSizeValue { get; set; }
    }
}
