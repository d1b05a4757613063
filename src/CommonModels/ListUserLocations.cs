/*
 * Data contract for one user-to-location row: the user's id, the location's GID, id and name, who
 * created the row and when, and an IS_DEFAULT flag stored as a string rather than a bool.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// CREATED_DATE is nullable, so a row may have no creation time; the other members are strings
    /// and default to null.
    /// </summary>
    [DataContract, Serializable]
    public class ListUserLocations
    {
        /// <summary>
        /// USERINFO_ID
        /// </summary>
        [DataMember]
        public string USERINFO_ID { get; set; }
        /// <summary>
        /// LOCATION_GID
        /// </summary>
        [DataMember]
        public string LOCATION_GID { get; set; }
        /// <summary>
        /// LOCATION_ID
        /// </summary>
        [DataMember]
        public string LOCATION_ID { get; set; }
        /// <summary>
        /// LOCATION_NAME
        /// </summary>
        [DataMember]
        public string LOCATION_NAME { get; set; }
        /// <summary>
        /// CREATED_DATE
        /// </summary>
        [DataMember]
        public System.Nullable<DateTime> CREATED_DATE { get; set; }
        /// <summary>
        /// CREATED_BY
        /// </summary>
        [DataMember]
        public string CREATED_BY { get; set; }
        /// <summary>
        /// IS_DEFAULT
        /// </summary>
        [DataMember]
        public string IS_DEFAULT { get; set; }
    }
}
