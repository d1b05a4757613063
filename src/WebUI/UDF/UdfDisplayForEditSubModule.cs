/*
 * Visibility entry for a named edit-form sub-module and its ids; IsShow 0 hides it, and declared
 * modules start at 1.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{ 
    [Serializable]
    [DataContract()]
    public class UdfDisplayForEditSubModule
    {
        [DataMember()]
        public string ModuleName { get; set; }
        [DataMember()]
        public string[] ModuleIds { get; set; }
        [DataMember()]
        public decimal IsShow { get; set; }
    }
}
