/*
 * One field's setting for an edit form of a type: sort position, group name, and hidden, required
 * and read-only flags held as decimals, plus a GUID. Every member is a data member marked
 * NotImport; UdfDisplayForEditSet.ListUdfEdit holds these per set.
 */
using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract()]
    public class UdfDisplayForEdit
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
        public string GroupName { get; set; }

        [DataMember()]
        [NotImport]
        public decimal IsRequired { get; set; }

        [DataMember()]
        [NotImport]
        public decimal IsReadonly { get; set; }


        [DataMember()]
        [NotImport]
        public string GUID { get; set; }
    }
}
