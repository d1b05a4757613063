/*
 * Carries province, city and county values, a URL and a default value together as one serializable
 * parameter object.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Allevik.FrameWorkCore.WebUI
{
    [DataContract]
    [System.Serializable]
    public class AddressParameter
    {
        /// <summary>
        /// 市id名称
        /// </summary>
        [DataMember]
        public string CityByID { get; set; }

        /// <summary>
        /// 省份id名称
        /// </summary>
        [DataMember]
        public string ProvinceByID { get; set; }

        /// <summary>
        /// 区镇id名称
        /// </summary>
        [DataMember]
        public string CountyByID { get; set; }

        /// <summary>
        /// This property and DefaultValueByID lack [DataMember], so data-contract serialization
        /// leaves them out.
        /// </summary>
        public string Url { get; set; }

        public string DefaultValueByID { get; set; }

        /// <summary>
        /// Every property starts as null until it is assigned.
        /// </summary>
        public AddressParameter()
        {
        }
    }
}
