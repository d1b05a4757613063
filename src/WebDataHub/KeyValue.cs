/*
 * Plain pair of a string Key and a string Value, with no logic.
 */
using Newtonsoft.Json.Linq;


namespace Allevik.FrameWorkCore.WebDataHub
{
    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
