/*
 * Data-contract record for one external system. It carries identifiers, display name, URL and
 * icon, and separate database user, password, name, address and type fields. SortID is the only
 * non-string member. DTO_LOGIN_USER_INFO.ListApps holds a list of these.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable, DataContract]
    public class DTO_EX_SYS_INFO
    {
        [DataMember]
        public string ExSysID { get; set; }
        [DataMember]
        public string SysID { get; set; }
        [DataMember]
        public string ExSysName { get; set; }
        [DataMember]
        public string SysUrl { get; set; }
        [DataMember]
        public string SysMICon { get; set; }
        [DataMember]
        public string DBUser { get; set; }
        [DataMember]
        public string DBPwd { get; set; }
        [DataMember]
        public string DBName { get; set; }
        [DataMember]
        public string DBIP { get; set; }
        [DataMember]
        public string DBType { get; set; }
        [DataMember]
        public int SortID { get; set; }
    }
}
