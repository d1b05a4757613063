/*
 * Extension that strips Nullable<T>. For int?, GetUnNullableType returns int, while a type such as
 * string or List<int> comes back unchanged.
 */
using System;
using System.ComponentModel;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    public static class TypeUtil
    {
        public static Type GetUnNullableType(this Type conversionType)
        {
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                NullableConverter nullableConverter = new NullableConverter(conversionType);
                conversionType = nullableConverter.UnderlyingType;
            }
            return conversionType;
        }
    }
}
