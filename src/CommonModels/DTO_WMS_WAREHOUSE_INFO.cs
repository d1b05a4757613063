/*
 * Data-contract record for one warehouse assigned to a user. It holds the warehouse's
 * organization, owning user and tenant IDs, its identity, name, default flag and icon, plus
 * server, database, login, password, database type and schema fields. DTO_LOGIN_USER_INFO caches a
 * list of these per user and, separately, a single current one.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable, DataContract]
    public class DTO_WMS_WAREHOUSE_INFO
    {
        [DataMember]
        public string WH_ORG_GID { get; set; }
        [DataMember]
        public string WH_ORG_NAME { get; set; }
        [DataMember]
        public string IS_SWITCH_BY_ORG { get; set; }
        [DataMember]
        public string USER_ID { get; set; }
        [DataMember]
        public string USERINFOID { get; set; }
        [DataMember]
        public string TTID { get; set; }
        //仓库
        [DataMember]
        public string WH_GID { get; set; }
        [DataMember]
        public string WH_ID { get; set; }
        [DataMember]
        public string WH_NAME { get; set; }
        [DataMember]
        public string IS_DEFAULT { get; set; }
        [DataMember]
        public string WH_SERVER { get; set; }
        [DataMember]
        public string WH_DATABASE { get; set; }
        [DataMember]
        public string WH_DB_LOGIN_ID { get; set; }
        [DataMember]
        public string WH_DB_LOGIN_PWD { get; set; }
        [DataMember]
        public string WH_DATABASE_TYPE { get; set; }
        [DataMember]
        public string WH_SCHEMA { get; set; }
        [DataMember]
        public string WH_ICON { get; set; }
    }
}
