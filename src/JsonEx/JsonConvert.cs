using Newtonsoft.Json;

namespace Allevik.FrameWorkCore.JsonEx
{
    /// <summary>
    /// Json 序列化（基于 Newtonsoft.Json）
    /// </summary>
    public static class JsonConvert
    {
        /// <summary>
        /// 反序列化
        /// </summary>
        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// 序列化；isDateFormat 为 true 时日期写成 "yyyy-MM-dd HH:mm:ss"，否则为 ISO 格式
        /// </summary>
        public static string JsonSerializer(this object obj, bool isDateFormat = true)
        {
            var settings = new JsonSerializerSettings();
            if (isDateFormat)
            {
                settings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, settings);
        }
    }
}
