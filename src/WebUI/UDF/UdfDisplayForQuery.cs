/*
 * One field's setting for a query grid of a type: sort position, hidden and frozen flags, width,
 * and search and content protect flags, all decimals, plus IsSummary held as a string. Every
 * member is a data member marked NotImport.
 */
using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract()]
    public class UdfDisplayForQuery
    {
        [DataMember()]
        [NotImport]
        public string TypeName { get; set; }

        [DataMember()]
        [NotImport]
        public string PropName { get; set; }

        [DataMember()]
        [NotImport]
        public decimal SortID { get; set; }

        [DataMember()]
        [NotImport]
        public decimal IsHidden { get; set; }

        [DataMember()]
        [NotImport]
        public decimal IsForzen { get; set; }

        [DataMember()]
        [NotImport]
        public decimal Width { get; set; }

        [DataMember()]
        [NotImport]
        public decimal IS_PROTECT_SEARCH { get; set; }

        [DataMember()]
        [NotImport]
        public decimal IS_PROTECT_CONTENT { get; set; }

        [DataMember()]
        [NotImport]
        public string IsSummary { get; set; }
    }
}
