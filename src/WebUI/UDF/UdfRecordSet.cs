/*
 * Data contracts for UDF values. UdfRecord ties a record ID and a string value to a
 * UdfRecordSetLine, which describes one field by name, display name and drop-down source.
 * UdfRecordSet groups such lines for a TTID and type name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    ///  UDF编辑记录集合
    /// </summary>
    [Serializable]
    [DataContract]
    public class UdfRecord
    {
        [DataMember]
        public string RecordID { get; set; }

        [DataMember]
        public UdfRecordSetLine SetLine { get; set; }

        [DataMember]
        public string RecordValue { get; set; }
    }

    /// <summary>
    ///  UDF编辑记录集合
    /// </summary>
    [Serializable]
    public class UdfRecordSet
    {
        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string TTID { get; set; }

        [DataMember]
        public List<UdfRecordSetLine> ListLine { get; set; }
    }

    /// <summary>
    ///  UDF编辑记录集合
    /// </summary>
    [Serializable]
    [DataContract]
    public class UdfRecordSetLine
    {
        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string TTID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// DataType and IsShowInQuery are decimals rather than enums or booleans, so readers
        /// compare numeric values.
        /// </summary>
        [DataMember]
        public decimal DataType { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public decimal IsShowInQuery { get; set; }

        [DataMember]
        public string DropDownListSource { get; set; }

        /// <summary>
        /// Drop-down items as key/value strings, held beside the raw DropDownListSource string.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> DdlSource { get; set; }
    }
}
