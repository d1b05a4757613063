/*
 * A list of key/value pairs that is sorted only when read. Add appends without checking for
 * duplicate keys. OrderBy and OrderByDescending sort the whole list by key with the default
 * comparer and return only the values.
 */
using System.Collections.Generic;
using System.Linq;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// 排序字典项
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class SortedItem<TKey,TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
    /// <summary>
    /// 排序字典
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class SortedDictionary<TKey,TValue>
    {
        List<SortedItem<TKey, TValue>> list = new List<SortedItem<TKey, TValue>>();

        public void Add(TKey key,TValue value)
        {
            list.Add(
                 new SortedItem<TKey, TValue>
                 {
                     Key = key,
                     Value = value
                 }
                );
        }

        public List<TValue> OrderBy()
        {
            // The sort is stable, so equal keys keep their insertion order; e.g. adding (2,a),
            // (1,b), (2,c) gives b, a, c.
            return list.OrderBy(m => m.Key).Select(m=>m.Value).ToList();
        }

        public List<TValue> OrderByDescending()
        {
            // The descending sort is stable too: the same items give a, c, b.
            return list.OrderByDescending(m => m.Key).Select(m => m.Value).ToList();
        }
    }


}
