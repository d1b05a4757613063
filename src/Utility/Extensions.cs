/*
 * Extension methods for common object, string, date, XML and DataTable tasks, several of which
 * walk object graphs by reflection. ConvertValue and Validate share one traversal. FindIEnumerable
 * decides whether a value is a collection, IsSimpleType decides whether a property is a leaf, and
 * other values are descended into while a depth budget lasts. ConvertValue rewrites properties
 * that carry a ConvertValueAttribute in place. Validate collects ValidatorFieldMessage entries
 * with dotted and indexed field paths, which ToValidate wraps in a ValidatorResult. The
 * check-digit pair, ComputeCheckCode and VerifyCheckCode, use mirrored positions so that a code
 * built by one passes the other.
 */
using Unity;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
namespace Allevik.FrameWorkCore.Utility
{
    public static class Extensions
    {
        /// <summary>
        /// Only an exact midnight (00:00:00, milliseconds ignored) is moved to 23:59:00 on the same
        /// day; any other time is returned as it is. The rebuilt value has
        /// DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime AppendSpecialTime(this DateTime dt)
        {
            if (dt.ToString("HHmmss") == "000000")
            {
                return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 0);
            }
            else return dt;
        }

        /// <summary>
        /// Nullable form of the overload above: null is returned unchanged, and a midnight value
        /// becomes 23:59:00 on the same day.
        /// </summary>
        public static DateTime? AppendSpecialTime(this DateTime? dateTime)
        {
            if (dateTime != null && dateTime.Value.ToString("HHmmss") == "000000")
            {
                DateTime dt = dateTime.Value;
                return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 0);
            }
            else return dateTime;
        }

        /// <summary>
        /// Replaces null property values in place and returns the same instance. Only string, int,
        /// decimal and double (and their nullable forms) get a default. A null property of any
        /// other type is written back as null.
        /// </summary>
        public static T ConvertNullToEmpty<T>(this T entity)
        {
            if (entity != null)
            {
                PropertyInfo[] pinfos = entity.GetType().GetProperties();
                foreach (PropertyInfo pi in pinfos)
                {
                    object pv = pi.GetValue(entity);
                    if (pv == null)
                    {
                        // Strings become empty and the listed numeric types become zero.
                        // Non-nullable numeric properties can never be null, so in practice only
                        // strings and nullable numbers are changed here.
                        if (pi.PropertyType == typeof(System.String))
                        {
                            pv = string.Empty;
                        }
                        else if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(int?))
                        {
                            pv = 0;
                        }
                        else if (pi.PropertyType == typeof(decimal) || pi.PropertyType == typeof(decimal?))
                        {
                            pv = Convert.ToDecimal(0);
                        }
                        else if (pi.PropertyType == typeof(double) || pi.PropertyType == typeof(double?))
                        {
                            pv = Convert.ToDouble(0);
                        }

                        // SetValue runs for every null property, including ones whose type got no
                        // replacement, and those keep null.
                        pi.SetValue(entity, pv);
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// Null input returns null, not an empty list. Otherwise the result is a new list whose
        /// items have been passed through ConvertNullToEmpty.
        /// </summary>
        public static List<T> ObjectConvertNullToEmpty<T>(this IEnumerable<T> list)
        {
            if (list == null) return null;
            else
            {
                List<T> data = new List<T>();
                foreach (T item in list.ToList())
                {
                    data.Add(item.ConvertNullToEmpty());
                }
                return data;
            }
        }

        /// <summary>
        /// Returns a one-character string, or "" when index is negative or past the end. For
        /// example, "abc".CharAt(3) gives "". A null string throws on the Length access.
        /// </summary>
        public static string CharAt(this string s, int index)
        {
            if (index >= s.Length || index < 0) return "";
            return s.Substring(index, 1);
        }

        /// <summary>
        /// Returns null for null input, an XElement for an object, or an object[] of XElements for
        /// a collection. When a collection is a property value, xe.Add spreads that array into
        /// sibling elements.
        /// </summary>
        public static object ToXml(this object input, string element = "ROOT")
        {
            if (input == null) return null;
            if (string.IsNullOrEmpty(element)) element = "ROOT";
            // EncodeName makes the element name legal in XML, since property names and the
            // caller's name may contain characters XML does not allow.
            element = XmlConvert.EncodeName(element);
            var xe = new XElement(element);
            if (input != null)
            {
                var inputType = input.GetType();
                if (input is IEnumerable && !CheckIsSimpleType(inputType))//只处理xxList类型。不处理像int[]等。
                {
                    // Each item is wrapped in an element with the same name. Items of value-type
                    // collections, such as List<int>, are boxed by Cast<object>, and simple items
                    // are written as their values.
                    return ((IEnumerable)input).Cast<object>().Select(m => m != null && CheckIsSimpleType(m.GetType()) ? new XElement(element, m) : m.ToXml(element)).ToArray();
                }

                var properties = inputType.GetProperties();
                // Each public property becomes a child element. Simple values are written
                // directly, so a null string gives an empty element. Complex values recurse, and a
                // null complex value makes ToXml return null, which the Where step drops.
                var values = properties.Select(prop => new { prop, name = XmlConvert.EncodeName(prop.Name) })
                    .Select(a => new { a, val = a.prop.GetValue(input, null) })
                    .Select(a => new { a, value = CheckIsSimpleType(a.a.prop.PropertyType) ?
                        new XElement(a.a.name, a.val) : a.val.ToXml(a.a.name) })
                    .Where(a => a.value != null)
                    .Select(a => a.value);
                xe.Add(values);

             }
            return xe;
        }

        public static string ToXML(this object obj)
        {
            return obj.ToXml().ToString();
        }

        /// <summary>
        /// Only these exact types count as simple alongside primitives and enums. Nullable forms other than
        /// decimal? and int?, such as DateTime?, are treated as complex and recursed into.
        /// </summary>
        private readonly static Type[] WriteTypes = new[]{
typeof(string),typeof(DateTime),typeof(System.Enum), typeof(decimal?),typeof(Guid),typeof(int?)};
        /// <summary>
        /// Decides whether ToXml writes a value directly or recurses into it. Primitives cover
        /// bool, char and the built-in integer and floating-point types, and IsEnum catches every
        /// enum.
        /// </summary>
        public static bool CheckIsSimpleType(this Type type)
        {
            return type.IsPrimitive || type.IsEnum || WriteTypes.Contains(type);
        }

        /// <summary>
        /// Joins the items and, when size is non-zero and the result is longer, cuts it so that the
        /// total length including appendChar equals size. For example, {"alpha","beta","gamma"}
        /// with "," and size 10 gives "alpha,b...". An empty list returns "".
        /// </summary>
        public static string ToSplit<T>(this IEnumerable<T> list, string separator, int size = 0, string appendChar = "...")
        {
            string value = string.Empty;
            if (list.Count() > 0)
            {
                value = string.Join(separator, list.ToArray());
                // size must be at least appendChar.Length when truncation happens, otherwise
                // Substring gets a negative length and throws.
                if (value.Length > size && size != 0)
                {
                    value = value.Substring(0, size - appendChar.Length) + appendChar;
                }
            }

            return value;
        }

        /// <summary>
        /// Keeps the first size segments of str split on split. For example, "a.b.c".ToSplit('.',
        /// 2) gives "a.b". A string with fewer segments than size, or a null or empty string, gives
        /// "".
        /// </summary>
        public static string ToSplit(this string str, char split, int size)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string[] strs = str.Split(split);
                if (strs.Length >= size)
                {
                    string[] ss = new string[size];
                    for (int i = 0; i < size; i++)
                    {
                        ss[i] = strs[i];
                    }
                    return string.Join(split.ToString(), ss);
                }
            }
            return "";
        }

        /// <summary>
        /// Null gives an empty string rather than a JSON null. Everything else is delegated to the
        /// project's JsonConvert.
        /// </summary>
        public static string ToJson(this object obj)
        {
            if (obj == null) return "";

            return JsonConvert.JsonSerializer(obj, false);
        }

        /// <summary>
        /// Copies by serializing to JSON and deserializing as T, so the copy holds only what that
        /// serializer writes and reads back. Null gives default(T).
        /// </summary>
        public static T QtCopy<T>(this T obj)
        {
            if (obj == null) return default(T);
            return JsonConvert.DeserializeObject<T>(obj.ToJson());
        }

        /// <summary>
        /// Lazily filters out null and empty strings, but keeps whitespace-only ones. A null list
        /// throws only when the result is first enumerated.
        /// </summary>
        public static IEnumerable<string> RemoveNull(this IEnumerable<string> list)
        {
            foreach (String item in list)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// ConvertValue changes obj in place and returns it. The cast returns null when obj is not
        /// a T.
        /// </summary>
        public static T ToConvertValue<T>(this object obj, bool isRead = true, int depth = 5) where T : class
        {
            var res = ConvertValue(obj, isRead, depth);
            return res as T;
        }
        /// <summary>
        /// Validate throws on a null obj because it calls GetType first.
        /// </summary>
        public static ValidatorResult ToValidate(this object obj, bool isRead = true, int depth = 3)
        {
            List<ValidatorFieldMessage> list = Validate(obj, isRead, "", depth);
            return new ValidatorResult()
            {
                Validators = list
            };
        }
        /// <summary>
        /// Rewrites in place each simple property marked with ConvertValueAttribute, using that
        /// attribute's key/name dictionary, and descends into collections and nested objects. It
        /// returns the same instance.
        /// </summary>
        private static object ConvertValue(object obj, bool isRead, int depth)
        {
            if (obj == null) return obj;
            Type seqType = obj.GetType();
            #region 是IEnumerable的情况
            // The collection branch spends one depth level before visiting the items. With the
            // default depth of 5, items are reached as long as the decremented depth is still
            // positive.
            if (FindIEnumerable(seqType) != null)
            {
                depth--;
                // The cast to IEnumerable<object> succeeds only for collections of reference
                // types. A List<int>, for example, gives null, and its items are skipped.
                var objs = obj as IEnumerable<object>;
                if (depth > 0 && objs != null)
                {
                    foreach (var item in objs)
                    {
                        ConvertValue(item, isRead, depth);
                    }
                }
            }
            #endregion
            #region 不是IEnumerable的情况
            else
            {
                var vType = seqType;
                foreach (PropertyInfo pi in vType.GetProperties())
                {
                    Type pType = pi.PropertyType;
                    if (FindIEnumerable(pType) != null)
                    {
                        depth--;
                        var list = pi.GetValue(obj);
                        if (list != null)
                        {
                            ConvertValue(list, isRead, depth);
                        }
                        continue;
                    }
                    // Only attributed properties of primitive, string, decimal or DateTime type
                    // are rewritten; other simple properties are left alone.
                    if (IsSimpleType(pType))
                    {
                        ConvertValueAttribute enumAttr = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(pi, nameof(ConvertValueAttribute));
                        if (enumAttr == null)
                        {
                            continue;
                        }
                        Dictionary<string, string> dict = enumAttr.GetKeyNameDictionary();
                        object pv = pi.GetValue(obj);
                        if (pv != null && dict.Any())
                        {
                            // In read mode a key becomes its name, and in write mode a name
                            // becomes its key. For example, with {"1":"Male"}, read turns "1" into
                            // "Male" and write turns "Male" into "1". A value not in the
                            // dictionary is written back unchanged.
                            if (isRead)
                            {
                                pv = dict.ContainsKey(pv.ToString()) ? dict[pv.ToString()] : pv;
                            }
                            else
                            {
                                if (dict.ContainsValue(pv.ToString()))
                                {
                                    pv = dict.First(a => a.Value.Equals(pv.ToString())).Key;
                                }
                            }
                            pi.SetValue(obj, pv);
                        }
                        continue;
                    }
                    else
                    {
                        var list = pi.GetValue(obj);
                        if (list != null && depth > 0)
                        {
                            // Nested non-simple objects lower depth as well, like collections.
                            ConvertValue(pi.GetValue(obj), isRead, depth - 1);
                        }
                        continue;
                    }
                }
            }
            #endregion
            return obj;
        }
        /// <summary>
        /// 检查是否为脚本字符串
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static bool IsScriptCharacter(this string content)
        {
            string str = content;
            string p = @"(?'comment'<!--.*?--[ /n/r]*>)";
            string script = @"(///*.*?/*//|////.*?[/n/r])";
            string p2 = string.Format(@"(?'script'<[ /n/r]*script[^>]*>(.*?{0}?)<[ /n/r]*/script[^>]*>)", script);
            string p_a = string.Format(@"(?s)({0}|{1})", p, p2);
            // Three passes strip HTML comments and script blocks, href attributes with a script
            // scheme, and src attributes pointing to script or server-page files. Null content
            // makes Regex.Replace throw.
            content = System.Text.RegularExpressions.Regex.Replace(content, p_a, string.Empty, RegexOptions.IgnoreCase);
            p_a = @" href[ ^=]*= *[\s\S]*script *:";
           content = System.Text.RegularExpressions.Regex.Replace(content, p_a, string.Empty, RegexOptions.IgnoreCase);
            p_a = @" src *= *['""]?[^\.]+\.(js|vbs|asp|aspx|php|jsp)['""]";
            content = System.Text.RegularExpressions.Regex.Replace(content, p_a, string.Empty, RegexOptions.IgnoreCase);
            // True means none of the passes removed anything, so nothing script-like was found.
            // Validate reports a field when this returns false.
            return (str == content);
        }
        /// <summary>
        /// 校验对象实例中的合法性。其中包括类型的检验
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isRead"></param>
        /// <param name="depth">深度</param>
        /// <returns></returns>
        private static List<ValidatorFieldMessage> Validate(object obj, bool isRead, string logName, int depth)
        {
            // logName is the path of the current object. A trailing dot is added so that child
            // fields are written as "Parent.Child".
            if (logName != "")
            {
                logName += ".";
            }
            List<ValidatorFieldMessage> vList = new List<ValidatorFieldMessage>();
            Type seqType = obj.GetType();
            #region 是IEnumerable的情况
            // Collections and nested objects consume depth here. A depth of 0 stops descent.
            if (FindIEnumerable(seqType) != null)
            {
                var objs = obj as IEnumerable<object>;
                if (depth > 0 && objs != null)
                {
                    depth--;
                    int i = 0;
                    foreach (var item in objs)
                    {
                        // List`1 names are dropped so that list items read as Orders[0]. Other
                        // collection types keep their type name, so an Order[] property gives
                        // Orders.Order[][0]. The Replace call removes the dot left before "[".
                        var xx = seqType.Name;
                        if (seqType.Name == "List`1")
                        {
                            xx = "";
                        }
                        string log = logName + xx + "[" + i + "]";
                        // Union also drops messages that Equals treats as duplicates of ones
                        // already collected.
                        vList = vList.Union(Validate(item, isRead, log.Replace(".[", "["), depth)).ToList();
                        i++;
                    }
                }
            }
            #endregion
            #region 不是IEnumerable的情况
            else
            {
                var vType = seqType;
                foreach (PropertyInfo p in vType.GetProperties())
                {
                    Type pType = p.PropertyType;
                    if (FindIEnumerable(pType) != null)
                    {
                        string log = logName + p.Name;
                        var list = p.GetValue(obj);
                        if (list != null)
                        {
                            // Collection properties pass the depth unchanged, and the collection
                            // branch above spends it. Orders[0].Name is therefore reached from the
                            // root with depth 3 as long as levels remain.
                            vList = vList.Union(Validate(list, isRead, log, depth)).ToList();
                        }
                    }
                    else if (IsSimpleType(Nullable.GetUnderlyingType(pType) ?? pType))
                    {
                        // Nullable properties are checked against their underlying type, so int?
                        // is validated like int.
                        Type nullType = pType.IsGenericType ? Nullable.GetUnderlyingType(pType) : pType;
                        string typeName = nullType.Name;
                        // Only these underlying types are checked. Other primitives such as byte
                        // or char pass through without any validation.
                        List<string> list = new List<string>() { "String", "DateTime", "Boolean", "Int32", "Double", "Decimal", "Int64" };
                        if (list.Contains(typeName))
                        {
                            var value = p.GetValue(obj);
                            RequiredAttribute requiredAttr = ReflectionTool.GetCustomAttributeEx<RequiredAttribute>(p, nameof(RequiredAttribute));//必填
                            #region 必填验证
                            // IsNullString treats null, empty and whitespace-only text as missing.
                            // A bool property is never missing here, because false prints as
                            // "False".
                            if (requiredAttr != null && value.IsNullString())
                            {
                                vList.Add(new ValidatorFieldMessage()
                                {
                                    Field = logName + p.Name,
                                    ErrorMessage = "不能为空"
                                });
                                continue;
                            }
                            // A required DateTime that is still DateTime.MinValue counts as
                            // missing. It is recognised by its text in the current culture, such
                            // as 0001/1/1 0:00:00.
                            if (requiredAttr != null && typeName == "DateTime" && !value.IsNullString())
                            {
                                if (value.ToString().Contains("0001/1/1")) {
                                    vList.Add(new ValidatorFieldMessage()
                                    {
                                        Field = logName + p.Name,
                                        ErrorMessage = "不能为空"
                                    });
                                    continue;
                                }
                            }
                            #endregion
                            ConvertValueAttribute enumAttr = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(p, nameof(ConvertValueAttribute));
                            #region 数据字典的校验
                            if (enumAttr != null)//数据字典
                            {
                                Dictionary<string, string> dict = enumAttr.GetKeyNameDictionary();//字典集
                                // Empty values skip the dictionary check. Read mode expects a key
                                // and write mode expects a name, mirroring ConvertValue. The error
                                // message lists at most three dictionary names.
                                if (!value.IsNullString())
                                {
                                    bool check = false;
                                    //为空时，不做验证
                                    if (isRead)
                                    {
                                        check = dict.ContainsKey(value.ToString());
                                    }
                                    else
                                    {
                                        check = dict.ContainsValue(value.ToString());
                                    }

                                    if (!check)
                                    {
                                        vList.Add(new ValidatorFieldMessage()
                                        {
                                            Field = logName + p.Name,
                                            ErrorMessage = $"{value}不存在,值必须为{string.Join(",", dict.Values.Take(3))}等."
                                        });
                                    }
                                    // Once a dictionary field has been checked, the length, script
                                    // and DTOEdit checks below are skipped for it.
                                    continue;
                                }
                            }
                            #endregion
                            if (nullType.Name == "String" && value != null)
                            {
                                //验证字符长度
                                int size = AttrTool.GetStringLengthFromAttribute(null, p, seqType);
                                // A size of zero or less means no limit. The script check runs
                                // only when the length is within the limit, so a field gets at
                                // most one of these two messages.
                                if (size > 0 && value.ToString().Length > size)
                                {
                                    vList.Add(new ValidatorFieldMessage()
                                    {
                                        Field = logName + p.Name,
                                        ErrorMessage = "长度不能超过" + size + "个."
                                    });
                                }
                                //验证特殊字符
                                else if (value != null && !string.IsNullOrEmpty(value.ToString()))
                                {
                                    if (!Extensions.IsScriptCharacter(value.ToString()))
                                    {
                                        vList.Add(new ValidatorFieldMessage()
                                        {
                                            Field = logName + p.Name,
                                            ErrorMessage = "不能包含js特殊字符"
                                        });
                                    }
                                    else
                                    {
                                        // DTOEditAttribute adds a character-set rule and the
                                        // composite key format rules, checked only after the
                                        // script test passes.
                                        DTOEditAttribute customAttr = ReflectionTool.GetCustomAttributeEx<DTOEditAttribute>(p, nameof(DTOEditAttribute));
                                        if (customAttr != null)
                                        {
                                            var twPerm = StringUtil.GetCharacterType(customAttr);
                                            //英文数字限制
                                            if (twPerm != CharacterType.Unlimited)
                                            {
                                                string errMsg = Allevik.FrameWorkCore.Utility.StringUtil.GetValidateMessage(twPerm, value.ToString());
                                                if (!String.IsNullOrEmpty(errMsg))
                                                {
                                                    vList.Add(new ValidatorFieldMessage()
                                                    {
                                                        Field = logName + p.Name,
                                                        ErrorMessage = errMsg
                                                    });
                                                    continue;
                                                }
                                            }
                                            // Composite key checks need a logged-in user, whose
                                            // TTID is required in format 2.
                                            if (customAttr.CompositiveKey > 0 && UserContext.IsLogin())
                                            {
                                                string currentTTID = UserContext.GetLoginUser().TTID;
                                                var splits = value.ToString().Split('.');
                                                // A continue inside this switch moves on to the next
                                                // property of the foreach, not out of the switch.
                                                switch (customAttr.CompositiveKey)
                                                {
                                                    case 1://屋号.卡名
                                                        if (splits.Length < 1)
                                                        {
                                                            vList.Add(new ValidatorFieldMessage()
                                                            {
                                                                Field = logName + p.Name,
                                                                ErrorMessage = "格式错误，正确格式如：DBA.Test"
                                                            }); continue;
                                                        }
                                                        break;
                                                    case 2://TTID.屋号.卡名
                                                        // Passes when the current TTID followed by a dot
                                                        // appears anywhere in the value and the value splits
                                                        // into at least two parts. For example, with TTID
                                                        // T1, "T1.DBA.Test" passes and "DBA.Test" fails.
                                                        if (!value. ToString().Contains(currentTTID + ".") || splits.Length < 2)
                                                        {
                                                            vList.Add(new ValidatorFieldMessage()
                                                            {
                                                                Field = logName + p.Name,
                                                                ErrorMessage = "格式错误,正确格式如：TTID.DBA.Test"
                                                            }); continue;
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        continue;
                    }
                    else
                    {
                        string log = logName + p.Name;
                        var o = p.GetValue(obj);
                        // Nested objects are validated with one less level, and a depth of 0
                        // leaves them unchecked.
                        if (o != null && depth > 0)
                        {
                            vList = vList.Union(Validate(o, isRead, log, depth - 1)).ToList();
                        }
                        continue;
                    }
                }
            }
            #endregion

            return vList;
        }
        public static string ToConvertDate(this string str)
        {
            // Only timestamps with fractional seconds and a positive "+hh:mm" offset match. Each
            // match is parsed, which converts it to local time, and is rewritten as "yyyy-MM-dd
            // HH:mm:ss". Timestamps ending in Z or a negative offset are left as they are.
            return Regex.Replace(str, @"\d+[\-]+\d+[\-]\d+T\d+[\:]\d+[\:]\d+[\.]\d+\+\d+[\:]\d+", (match) =>
            {
                return Convert.ToDateTime(match.Value).ToString("yyyy-MM-dd HH:mm:ss");
            });
        }
        /// <summary>
        /// 对象是否为NULL或EMPTY
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static bool IsNullString(this object obj)
        {
            string str = string.Empty;
            try
            {
                // A null obj throws NullReferenceException here, which is caught, so null counts
                // as empty.
                str = obj.ToString();
            }
            catch { }
            return string.IsNullOrWhiteSpace(str);
        }
        /// <summary>
        /// 是否为简单类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static bool IsSimpleType(Type type)
        {
            // Nullable<T> is not a simple type here. Validate unwraps it before asking, but
            // ConvertValue does not, so attributed nullable properties take the nested-object
            // path.
            return type.IsPrimitive
              || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }
        /// <summary>
        /// 判断这个Type是否为IEnumerable类型。如果是。返回这个接口的泛型类型
        /// </summary>
        /// <param name="seqType"></param>
        /// <returns></returns>
        private static Type FindIEnumerable(Type seqType)
        {
            // Strings are IEnumerable<char>, but they are excluded so that they are treated as
            // leaf values.
            if (seqType == null || seqType == typeof(string))
                return null;
            if (seqType.IsArray)
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
            // Looks for a generic argument T for which the type is an IEnumerable<T>. For example,
            // List<Order> gives IEnumerable<Order>.
            if (seqType.IsGenericType)
            {
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (ienum.IsAssignableFrom(seqType))
                    {
                        return ienum;
                    }
                }
            }
            // Interfaces are searched next. For example, Dictionary<string,int> matches through
            // its IEnumerable<KeyValuePair<string,int>>. A non-generic ArrayList has only
            // non-generic interfaces, so it returns null and is not treated as a collection.
            Type[] ifaces = seqType.GetInterfaces();
            if (ifaces != null && ifaces.Length > 0)
            {
                foreach (Type iface in ifaces)
                {
                    Type ienum = FindIEnumerable(iface);
                    if (ienum != null)
                    {
                        return ienum;
                    }
                }
            }
            // Base types are searched last, stopping at object.
            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }
            return null;
        }

        /// <summary>
        /// 检查sql语句是否包含delete,drop,exec或update（大小写均考虑）
        /// </summary>
        /// <returns>true：包含delete、drop、exec或update；false：均不包含</returns>
        public static bool CheckSql(string sql)
        {
            //sql语句中的关键字判断
            if (!(!sql.ToUpper().Contains("DELETE ") && !sql.ToUpper().Contains("DROP ") && !sql.ToUpper().Contains("EXEC ")) || sql.ToUpper().Contains("UPDATE "))
            {
                // True when the upper-cased text contains "DELETE ", "DROP ", "EXEC " or "UPDATE
                // ", each with its trailing space, anywhere in the text. A null sql throws.
                return true;
            }
            else
                return false;
        }

        public static bool IsSpecialCharacter(this string str, out string error)
        {
            error = "";
            // Allowed characters are ASCII letters and digits, the common CJK block U+4E00 to
            // U+9FA5, whitespace, and a fixed set of hyphen, dot, bracket, dash, slash and
            // underscore forms. An empty string matches and returns true.
            if (!Regex.IsMatch(str, @"^[a-zA-Z0-9\u4e00-\u9fa5\-\.\(\)\[\]\（\）\【\】\—\s\/_]*$"))
            {
                error = C.R("请输入字母数字短横线中文小数点括号");
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// 转资源 
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ToConvertResource(this Dictionary<string, string> dict)
        {
            // Builds a new dictionary with the same keys and each value passed through C.R. A null
            // or empty dictionary is returned as the same instance.
            if (dict != null && dict.Any())
            {
                return dict.ToDictionary(a => a.Key, a => C.R(a.Value));
            }
            return dict;
        }

        /// <summary>
        /// 如果为null，则从Domain中创建
        /// </summary>
        /// <param name="unity"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static T CR<T>(this IUnityContainer unity, T t) where T : class
        {
            // Returns t when it is set, and otherwise resolves T from the Unity container, which
            // throws if T cannot be resolved.
            if (t == null)
            {
                return unity.Resolve<T>();
            }
            return t;
        }

        /// <summary>
        /// 判断类型是否为数值型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsNumericType(this Type type)
        {
            // Type.GetTypeCode gives an enum's underlying code, so enums count as numeric.
            // Nullable types give TypeCode.Object and return false, as do char and bool.
            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 校验码校验
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool VerifyCheckCode(this string code)
        {
            if (!Regex.IsMatch(code, @"^[0-9]+$"))
            {
                throw new Exception("编码为空或存在非数字类型字符");
            }

            // Digits are reversed so that position 1 is the rightmost digit, which is the check
            // digit being verified.
            var listArr = code.ToCharArray().Select(c => int.Parse(c.ToString())).Reverse().ToList();

            int lastVal = 0;
            int oddTotal = 0;
            int eventTotal = 0;
            // Starting from the right, position 1 is the check digit. Even positions have weight 3
            // and odd positions from 3 on have weight 1.
            for (int i = 1; i <= listArr.Count; i++)
            {
                if (i == 1)
                {
                    lastVal = listArr[i - 1];
                }
                else
                {
                    if (i % 2 == 0)
                    {
                        eventTotal += listArr[i - 1];
                    }
                    else
                    {
                        oddTotal += listArr[i - 1];
                    }
                }
            }
            int addTotal = eventTotal * 3 + oddTotal;
            int modVal = addTotal % 10;
            // For example, "1236" reversed is 6,3,2,1. The even positions sum to 3+1=4 and the odd
            // ones give 2, so the total is 4*3+2=14. Then 10-4=6 equals the check digit, and the
            // result is true.
            return lastVal == (modVal == 0 ? 0 : 10 - modVal);
        }


        /// <summary>
        /// 计算基码的校验码
        /// </summary>
        /// <param name="originCode">基码</param>
        /// <returns></returns>
        public static string ComputeCheckCode(this string originCode)
        {
            if (!Regex.IsMatch(originCode, @"^[0-9]+$"))
            {
                throw new Exception("编码为空或存在非数字类型字符");
            }

            // Reversing the base code puts its rightmost digit at position 1, which becomes
            // position 2 once the check digit is appended. That is why the weights here are the
            // mirror of VerifyCheckCode's.
            var listArr = originCode.ToCharArray().Select(c => int.Parse(c.ToString())).Reverse().ToList();
            //偶数位总和
            int eventTotal = 0;
            //奇数位总和
            int oddTotal = 0;
            for (int i = 1; i <= listArr.Count; i++)
            {
                if (i % 2 == 0)
                {
                    eventTotal += listArr[i - 1];
                }
                else
                {
                    oddTotal += listArr[i - 1];
                }
            }
            // Odd positions have weight 3 here. For example, "123" reversed is 3,2,1, giving odd
            // 3+1=4 and even 2, so the total is 4*3+2=14, and 14 % 10 = 4 makes the check digit
            // "6".
            int addTotal = oddTotal * 3 + eventTotal;
            int modVal = addTotal % 10;
            return modVal == 0 ? "0" : (10 - modVal).ToString();
        }

        /// <summary>
        /// 根据固定次数，复制DataTable的记录行，扩充DataTable
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="times"></param>
        /// <param name="newTableName"></param>
        /// <returns></returns>
        public static DataTable ExpandRowsByFixTime(this DataTable dt, int times,string newTableName=null)
        {
            // Zero or negative counts throw, so every source row appears at least once.
            if (!(times>0))
            {
                throw new Exception("扩充次数必须大于0");
            }
            // Clone copies the schema and primary key but no rows.
            DataTable dtNew = dt.Clone();
            DataColumn colExpand = null;
            // The sequence column gets a name the table does not use yet, falling back to the name
            // with a 1 suffix.
            if (!dtNew.Columns.Contains("EXPAND_ROW_INTERNAL_SEQ"))
            {
                colExpand = new DataColumn("EXPAND_ROW_INTERNAL_SEQ", typeof(System.Int32));
            }
            else
                colExpand = new DataColumn("EXPAND_ROW_INTERNAL_SEQ1", typeof(System.Int32));
            dtNew.Columns.Add(colExpand);

            // The sequence column is appended to the existing primary key, so copies of one source
            // row differ by their sequence number.
            DataColumn[] pks = new DataColumn[dtNew.PrimaryKey.Length + 1];
            for (int i = 0; i < dtNew.PrimaryKey.Length; i++)
            {
                pks[i] = dtNew.PrimaryKey[i];
            }
            pks[pks.Length - 1] = colExpand;
            dtNew.PrimaryKey = pks;

            foreach (DataRow dr in dt.Rows)
            {
                // The last slot holds the sequence number. The same array is reused for every
                // copy, because Rows.Add copies the values into a new row.
                object[] objArr = new object[dr.ItemArray.Length + 1];
                for (int i = 0; i < dr.ItemArray.Length; i++)
                {
                    objArr[i] = dr.ItemArray[i];
                }
                // Each row is added times times, numbered 1 to times. For example, two rows with
                // times 3 give six rows, each source row carrying 1, 2 and 3.
                for (int i = 0; i < times; i++)
                {
                    objArr[dr.ItemArray.Length] = i + 1;
                    dtNew.Rows.Add(objArr);
                }
            }
            if (!string.IsNullOrEmpty(newTableName))
                dtNew.TableName = newTableName;
            return dtNew;
        }


        /// <summary>
        /// 根据特定列值，复制DataTable的记录行，扩充DataTable
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colName"></param>
        /// <param name="newTableName"></param>
        /// <returns></returns>
        public static DataTable ExpandRowsBySpecificColumn(this DataTable dt, string colName, string newTableName = null)
        {
            // colName must exist, since its value sets each row's repeat count.
            if (string.IsNullOrEmpty(colName) || !dt.Columns.Contains(colName))
            {
                throw new Exception("请提供正确的列名");
            }
           
            DataTable dtNew = dt.Clone();
            DataColumn colExpand = null;
            if (!dtNew.Columns.Contains("EXPAND_ROW_INTERNAL_SEQ"))
            {
                colExpand = new DataColumn("EXPAND_ROW_INTERNAL_SEQ", typeof(System.Int32));
            }
            else
                colExpand = new DataColumn("EXPAND_ROW_INTERNAL_SEQ1", typeof(System.Int32));

            dtNew.Columns.Add(colExpand);

            DataColumn[] pks = new DataColumn[dtNew.PrimaryKey.Length + 1];
            for (int i = 0; i < dtNew.PrimaryKey.Length; i++)
            {
                pks[i] = dtNew.PrimaryKey[i];
            }
            pks[pks.Length - 1] = colExpand;
            dtNew.PrimaryKey = pks;
            int times = 1;
            foreach (DataRow dr in dt.Rows)
            {
                // TryParse sets times to 0 on failure, so DBNull, text or non-positive values fall
                // back to a single copy. A value of "3" gives three copies numbered 1 to 3.
                int.TryParse(dr[colName].ToString(), out times);
                if (!(times>0))
                {
                    times = 1;
                }
                object[] objArr = new object[dr.ItemArray.Length + 1];
                for (int i = 0; i < dr.ItemArray.Length; i++)
                {
                    objArr[i] = dr.ItemArray[i];
                }
                for (int i = 0; i < times; i++)
                {
                    objArr[dr.ItemArray.Length] = i + 1;
                    dtNew.Rows.Add(objArr);
                }
            }
            if (!string.IsNullOrEmpty(newTableName))
                dtNew.TableName = newTableName;
            return dtNew;
        }
    }
}
