/*
 * Data-contract record for one customer right: the customer's GID and ID plus two flags, all kept
 * as strings. DTO_LOGIN_USER_INFO caches lists of these per user.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable, DataContract]
    public class CUSTOMER_RIGHT
    {
        [DataMember]
        public string CUSTOMER_GID { get; set; }
        [DataMember]
        public string CUSTOMER_ID { get; set; }
        [DataMember]
        public string IS_AUTHORIZATION { get; set; }
        [DataMember]
        public string IS_DEFAULT { get; set; }
    }
}
