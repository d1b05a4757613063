/*
 * Describes one search condition: a field name, a QueryMethod, a value, and optional Prefix and
 * OrGroup strings. Data-contract attributes make it serializable, and KnownType(string[]) lets the
 * serializer handle the string arrays that Value can hold as object. QueryModel collects these
 * items.
 */
using Newtonsoft.Json;
using Allevik.FrameWorkCore.JsonEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch.Model
{
    /// <summary>
    /// 查询条件项
    /// </summary>
    [Serializable, DataContract, KnownType(typeof(string[]))]
    public class ConditionItem
    {
        /// <summary>
        /// Backing field returned as is by the getter; only the setter normalizes what goes in.
        /// </summary>
        private object _value;

        public ConditionItem() { }

        /// <summary>
        /// Stores val straight into _value and skips the setter, so a List&lt;int&gt; passed here
        /// stays a List instead of becoming an int[].
        /// </summary>
        public ConditionItem(string field, QueryMethod method, object val)
        {
            Field = field;
            Method = method;
            _value = val;
        }

        [DataMember]
        public string Field { get; set; }
        [DataMember]
        public QueryMethod Method { get; set; }
        [DataMember]
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Json.NET yields a JArray when an object-typed value holds an array, and that
                // JArray is turned into a string[] here. List<int> and List<string> become arrays,
                // and anything else, including null, is stored unchanged.
                if (value is Newtonsoft.Json.Linq.JArray)
                {
                    _value = JsonEx.JsonConvert.DeserializeObject<string[]>(value.ToString());
                }
                else if (value is List<int>)
                {
                    var lis = value as List<int>;
                    _value = lis.ToArray();
                }
                else if (value is List<string>)
                {
                    var lis = value as List<string>;
                    _value = lis.ToArray();
                }
                else
                {
                    _value = value;
                }

            }
        }
        /// <summary>
        /// 当查询对象为In时，指定前缀
        /// </summary>
        [DataMember]
        public string Prefix { get; set; }
        /// <summary>
        /// 或查询组
        /// </summary>
        [DataMember]
        public string OrGroup { get; set; }
    }
}
