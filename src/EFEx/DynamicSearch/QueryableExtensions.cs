/*
 * Turns QueryModel condition items into one LINQ predicate for an IQueryable. Where picks the
 * items for a prefix and groups them, then asks GetExpression for each item's comparison.
 * ChangeType converts each value to the property's underlying type. Equal yields a parameterised
 * equality, and StdIn yields a Contains over a typed constant array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// 按 QueryModel 过滤：只取 Prefix 等于 prefix 的条件（prefix 为空时取无 Prefix 的条件）；
        /// 同一 OrGroup 内 OR，组与组之间 AND。
        /// 注意：须是本类唯一名为 Where 的公共方法（CrudRepository 通过反射 GetMethod("Where") 调用）。
        /// </summary>
        public static IQueryable<T> Where<T>(this IQueryable<T> query, QueryModel model, string prefix = "")
        {
            if (model?.Items == null)
            {
                return query;
            }
            var param = Expression.Parameter(typeof(T), "c");
            Expression body = null;
            // An empty or null prefix selects only items with no Prefix; it does not select all
            // items.
            var items = model.Items.Where(x => string.IsNullOrEmpty(prefix) ? string.IsNullOrEmpty(x.Prefix) : x.Prefix == prefix);
            // An item without OrGroup forms a group of its own.
            foreach (var group in items.GroupBy(x => string.IsNullOrEmpty(x.OrGroup) ? (object)x : x.OrGroup))
            {
                // Example: items A and B in group g1 plus C with no group give (A || B) && C.
                Expression orExp = null;
                foreach (var item in group)
                {
                    var exp = GetExpression(param, item);
                    orExp = orExp == null ? exp : Expression.OrElse(orExp, exp);
                }
                body = body == null ? orExp : Expression.AndAlso(body, orExp);
            }
            // Reached when no item matched the prefix, so the query goes back unfiltered.
            if (body == null)
            {
                return query;
            }
            return Queryable.Where(query, Expression.Lambda<Func<T, bool>>(body, param));
        }

        private static Expression GetExpression(ParameterExpression param, ConditionItem item)
        {
            // Field must name a property of T exactly; Expression.Property throws
            // ArgumentException otherwise.
            var property = Expression.Property(param, item.Field);
            var type = TypeUtil.GetUnNullableType(property.Type);
            if (item.Method == QueryMethod.StdIn)
            {
                // A constant array: EF writes it as IN (...).
                var values = (item.Value is IEnumerable && !(item.Value is string)) ? ((IEnumerable)item.Value).Cast<object>() : new[] { item.Value };
                // Elements take the property's declared type, nullable included, so Contains<int?>
                // matches an int? column; each value is converted to the underlying type first and
                // stored into its slot.
                var array = Array.CreateInstance(property.Type, values.Count());
                int i = 0;
                foreach (var value in values)
                {
                    array.SetValue(ChangeType(value, type), i++);
                }
                return Expression.Call(typeof(Enumerable), "Contains", new[] { property.Type }, Expression.Constant(array), property);
            }
            // The value goes in as a closure member, so EF sends it as a parameter.
            var val = ChangeType(item.Value, type);
            Expression<Func<object>> closure = () => val;
            return Expression.Equal(property, Expression.Convert(closure.Body, property.Type));
        }

        /// <summary>
        /// Null and values already of the target type pass through; anything else goes through
        /// Convert.ChangeType, which throws for text it can't parse or for types without
        /// IConvertible.
        /// </summary>
        private static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            return Convert.ChangeType(value, type);
        }
    }
}
