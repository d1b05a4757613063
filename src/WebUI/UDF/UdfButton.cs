/*
 * Serializable data contract extending BaseButtonParameter with how a user-defined button is
 * invoked (invoke type, job class, procedure name, type name, URL) plus TTID and SysID values.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract()] 
    public class UdfButton : BaseButtonParameter
    {
        
        [DataMember()]
        public string InvokeType { get; set; }
         
        [DataMember()]
        public string JobClass { get; set; }

        [DataMember()]
        public string ProcName { get; set; }

        [DataMember()]
        public string TypeName { get; set; }

        [DataMember()]
        public string TTID { get; set; }

        [DataMember()]
        public string SysID { get; set; }

        [DataMember()]
        public string Url { get; set; }
    }
}
