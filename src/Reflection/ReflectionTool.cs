/*
 * Caches reflection lookups in two process-wide concurrent dictionaries, so repeated queries on
 * the same type or member skip reflection. One maps a type to its public properties. The other
 * maps a (member, attribute type, class-name filter) triple to the attribute found. The by-name
 * property lookup and the value getter build on the property cache. The display formatter turns a
 * property value into text, formatting dates with the shared format setting.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Allevik.FrameWorkCore.CommonModels;

namespace Allevik.FrameWorkCore.Reflection
{
    /// <summary>
    /// 反射帮助类：特性与属性按类型缓存
    /// </summary>
    public static class ReflectionTool
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertyInfos = new ConcurrentDictionary<Type, PropertyInfo[]>();
        /// <summary>
        /// The class-name filter is part of the key, so the same member and type asked with and
        /// without a name are cached separately. A miss is stored as null too, so an absent
        /// attribute is not searched for again.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<MemberInfo, Type, string>, Attribute> _attributes = new ConcurrentDictionary<Tuple<MemberInfo, Type, string>, Attribute>();

        /// <summary>
        /// 取成员上的特性（可按特性类名过滤），无则返回null
        /// </summary>
        public static T GetCustomAttributeEx<T>(this MemberInfo m, string attributeName = null) where T : Attribute
        {
            if (m == null)
            {
                return null;
            }
            var key = Tuple.Create(m, typeof(T), attributeName);
            // Finds attributes assignable to T, including inherited ones. With a name, the first
            // whose exact runtime class name matches wins, so a subclass of T with another class
            // name is skipped.
            return (T)_attributes.GetOrAdd(key, k => m.GetCustomAttributes(typeof(T), true).Cast<Attribute>()
                .FirstOrDefault(a => attributeName == null || a.GetType().Name == attributeName));
        }

        /// <summary>
        /// 取类型的公共属性（缓存）
        /// </summary>
        public static PropertyInfo[] GetPropertyInfosFromCache(this Type type)
        {
            return _propertyInfos.GetOrAdd(type, t => t.GetProperties());
        }

        /// <summary>
        /// 按名称取属性，名称为空或不存在返回null
        /// </summary>
        public static PropertyInfo GetPropertyInfoFromCache(this Type type, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Linear scan of the cached array; the name comparison is ordinal and case-sensitive.
            return GetPropertyInfosFromCache(type).FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// 取对象的属性值，对象为空或属性不存在返回null
        /// </summary>
        public static object GetPropertyValue(string propName, object obj)
        {
            if (obj == null)
            {
                return null;
            }
            var p = GetPropertyInfoFromCache(obj.GetType(), propName);
            return p?.GetValue(obj);
        }

        /// <summary>
        /// 取属性的显示值：null为""，日期按QtFormatSetting.DateFormatString格式化
        /// </summary>
        public static string GetPropertyFormatValue(PropertyInfo p, object obj)
        {
            // p must be a property of obj's type; only DateTime gets the shared format, and every
            // other value, numbers included, uses its own ToString.
            var value = p.GetValue(obj);
            if (value == null)
            {
                return "";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(QtFormatSetting.GetQtFormatSettingByCache().DateFormatString);
            }
            return value.ToString();
        }
    }
}
