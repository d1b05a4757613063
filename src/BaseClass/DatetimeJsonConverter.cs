 /*
  * Reads and writes DateTime values for System.Text.Json in a fixed text format.
  */
 using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 自定义时间格式转换器
    /// </summary>
    public class DatetimeJsonConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                // TryParse uses the current culture, so local date formats are accepted; any other
                // token, or a string it cannot parse, falls to GetDateTime, which throws unless
                // the value is ISO 8601.
                if (DateTime.TryParse(reader.GetString(), out DateTime date))
                    return date;
            }
            return reader.GetDateTime();
        }

        /// <summary>
        /// Output drops fractional seconds and any time zone, so a round trip loses them.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString("yyyy-MM-dd HH:mm:ss"));
    }
}
