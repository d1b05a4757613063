/*
 * Parses reply text by its first non-blank character: XML is loaded and also converted to a
 * JObject, a JSON object is parsed directly, a JSON array is wrapped under the root property, and
 * anything else stays raw text. The instance getters read values by JSON path, or by XPath for
 * XML. The static helpers escape values for a request template and search a token tree for
 * properties by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 一次请求的返回结果，按内容解析为Json、Xml或文本
    /// </summary>
    public class Response
    {
        /// <summary>
        /// 返回内容是Json数组时，数组放在这个属性下，如 response[0].root[0].name
        /// </summary>
        public const string ArrayPropertyName = "root";

        private string _text;
        private XmlDocument _xml;

        public Response(string text)
        {
            _text = text;
            // Null text counts as empty and becomes Text; leading whitespace is ignored for
            // detection and parsing, but _text keeps it.
            string trimText = text == null ? "" : text.TrimStart();
            if (trimText.StartsWith("<"))
            {
                ResultType = ResponseType.Xml;
                _xml = new XmlDocument();
                // Malformed content after a matching first character throws here or in the JSON
                // parse below; there is no fallback to Text.
                _xml.LoadXml(trimText);
                // SerializeXmlNode makes the root element a property, so paths start with its
                // name, e.g. <a><b>1</b></a> gives a.b = "1".
                JsonObj = JObject.Parse(JsonConvert.SerializeXmlNode(_xml));
            }
            else if (trimText.StartsWith("{"))
            {
                ResultType = ResponseType.Json;
                JsonObj = JObject.Parse(trimText);
            }
            else if (trimText.StartsWith("["))
            {
                ResultType = ResponseType.Json;
                JsonObj = new JObject(new JProperty(ArrayPropertyName, JArray.Parse(trimText)));
            }
            else
            {
                ResultType = ResponseType.Text;
            }
        }

        public ResponseType ResultType { get; set; }

        /// <summary>
        /// Json内容(Xml时为其转换后的Json)，文本时为null
        /// </summary>
        public JObject JsonObj { get; set; }

        /// <summary>
        /// 按路径取值，不存在时为null
        /// </summary>
        public JToken GetJobjectValue(string path)
        {
            if (JsonObj == null)
                return null;
            return JsonObj.SelectToken(path);
        }

        /// <summary>
        /// 按路径取字符串值：字符串去掉引号，其他为紧凑的Json；不存在时为null；文本时为整个内容
        /// </summary>
        public string GetJobjStrValue(string path)
        {
            if (ResultType == ResponseType.Text)
                return _text;
            JToken token = GetJobjectValue(path);
            if (token == null)
                return null;
            if (token.Type == JTokenType.String)
                return token.Value<string>();
            // E.g. the number 5 gives "5", and an object gives {"x":1} on one line.
            return token.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Xml按路径取节点，路径中的"."换为"/"
        /// </summary>
        public XPathNodeIterator GetXmlObjValue(string path)
        {
            if (_xml == null)
                return null;
            // E.g. "a.b" becomes the XPath "a/b".
            return _xml.CreateNavigator().Select(path.Replace(".", "/"));
        }

        /// <summary>
        /// 按请求模板的格式转义值：Json模板转义为Json字符串内容，Xml模板转义Xml字符
        /// </summary>
        public static string transferrExp(string value, string requestTemplate)
        {
            if (value == null)
                return "";
            string template = requestTemplate == null ? "" : requestTemplate.TrimStart();
            if (template.StartsWith("{") || template.StartsWith("["))
            {
                // ToString wraps the value in quotes with escapes, and dropping the outer two
                // characters leaves text that fits inside the template's own quotes, e.g. a"b
                // gives a\"b.
                string json = JsonConvert.ToString(value);
                return json.Substring(1, json.Length - 2);
            }
            if (template.StartsWith("<"))
                return System.Security.SecurityElement.Escape(value);
            return value;
        }

        /// <summary>
        /// 树中第一个名为name的属性的值
        /// </summary>
        public static JToken GetJobjectFirstValue(string name, JToken jtoken)
        {
            return FindToken(jtoken, name);
        }

        /// <summary>
        /// 树中第一个名为name的属性的值的子项
        /// </summary>
        public static JToken[] GetJobjectValues(string name, JToken jtoken)
        {
            JToken value = FindToken(jtoken, name);
            if (value == null)
                return null;
            return value.Children().ToArray();
        }

        /// <summary>
        /// 查找第一个名为name的属性的值
        /// </summary>
        public static JToken FindToken(JToken jtoken, string name)
        {
            List<JToken> tokens = new List<JToken>();
            FindToken(jtoken, name, ref tokens);
            return tokens.FirstOrDefault();
        }

        /// <summary>
        /// 查找所有名为name的属性的值，加入tokens
        /// </summary>
        public static void FindToken(JToken jtoken, string name, ref List<JToken> tokens)
        {
            JContainer container = jtoken as JContainer;
            if (container == null)
                return;
            // Descendants skips jtoken itself but reaches every depth in document order, so
            // FindToken returns the first match in that order, not necessarily the shallowest.
            foreach (JProperty property in container.Descendants().OfType<JProperty>())
            {
                if (property.Name == name)
                    tokens.Add(property.Value);
            }
        }
    }
}
