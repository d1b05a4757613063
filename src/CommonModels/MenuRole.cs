/*
 * Data-contract record for one menu entry granted to a role. SetListMenuRoles combines SysID and
 * DefaultUrl into lookup keys and skips entries whose DefaultUrl is empty.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable, DataContract]
    public class MenuRole
    {
        [DataMember]
        public string RoleID { get; set; }
        [DataMember]
        public string SysID { get; set; }
        [DataMember]
        public string MenuID { get; set; }

        [DataMember]
        public string MenuName { get; set; }
        [DataMember]
        public string ParentID { get; set; }
        [DataMember]
        public int SortNo { get; set; }
        /// <summary>
        /// Entries with an empty DefaultUrl stay in the cached list but get no lookup key.
        /// </summary>
        [DataMember]
        public string DefaultUrl { get; set; }
        [DataMember]
        public string OPEN_TARGET { get; set; }

    }
}
