using System;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 分页
    /// </summary>
    public static class Pagination<T>
    {
        /// <summary>
        /// Counts only when asked, sorts by every field of sort ("A,B") in direction dir, then skips and takes
        /// (pageSize 0: no Take).
        /// </summary>
        public static IQueryable<T> PageList(IQueryable<T> query, int skip, int pageSize, string sort, string dir, out int count, bool isGetTotalCount)
        {
            count = isGetTotalCount ? query.Count() : 0;
            if (!string.IsNullOrEmpty(sort))
            {
                var direction = string.IsNullOrEmpty(dir) ? "asc" : dir;
                var ordering = string.Join(",", sort.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim() + " " + direction));
                query = DynamicQueryableExtensions.OrderBy(query, ordering);
            }
            if (skip > 0)
            {
                query = query.Skip(skip);
            }
            if (pageSize > 0)
            {
                query = query.Take(pageSize);
            }
            return query;
        }
    }
}
