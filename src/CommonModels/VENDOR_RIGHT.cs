/*
 * Data-contract record for one vendor right: GID, ID and two string flags. DTO_LOGIN_USER_INFO
 * caches these lists per user.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable, DataContract]
    public class VENDOR_RIGHT
    {
        [DataMember]
        public string VENDOR_GID { get; set; }
        [DataMember]
        public string VENDOR_ID { get; set; }
        [DataMember]
        public string IS_AUTHORIZATION { get; set; }
        [DataMember]
        public string IS_DEFAULT { get; set; }
    }
}
