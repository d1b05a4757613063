/*
 * Carries one page of results together with the page index, total count and page count, all copied
 * or derived from the search parameters' PageInfo.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;

namespace Allevik.FrameWorkCore.BaseClass
{
    public class PageOf<T>
    {
        [DataMember]
        public int pageCount;

        [DataMember]
        public int pageIndex;

        [DataMember]
        public IEnumerable<T> list;

        [DataMember]
        public int total;

        public PageOf() { }

        public PageOf(List<T> list, SearchParameters SearchParameters)
        {
            this.list = list;
            pageIndex = SearchParameters.PageInfo.CurrentPage;
            total = SearchParameters.PageInfo.TotalCount;
            // This is ceiling division. With total 21 and page size 10, (21 + 9) / 10 = 3 pages. A
            // page size of 0 or less gives 1 page when there are rows, and 0 otherwise.
            pageCount = SearchParameters.PageInfo.PageSize > 0 ? (total + SearchParameters.PageInfo.PageSize - 1) / SearchParameters.PageInfo.PageSize : (total > 0 ? 1 : 0);

        }
    }
}
