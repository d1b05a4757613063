using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 分页信息
    /// </summary>
    [Serializable, DataContract]
    public class PageInfo
    {
        public PageInfo()
        {
            CurrentPage = 1;
            IsGetTotalCount = true;
        }

        /// <summary>
        /// 当前页（从1开始）
        /// </summary>
        [DataMember]
        public int CurrentPage { get; set; }

        /// <summary>
        /// 每页行数，0 表示不分页
        /// </summary>
        [DataMember]
        public int PageSize { get; set; }

        /// <summary>
        /// 大于0时优先于页码
        /// </summary>
        [DataMember]
        public int SkipCount { get; set; }

        /// <summary>
        /// 排序字段，多个用逗号分隔，如 "A,B"
        /// </summary>
        [DataMember]
        public string SortField { get; set; }

        /// <summary>
        /// 排序方向 asc/desc
        /// </summary>
        [DataMember]
        public string SortDirection { get; set; }

        /// <summary>
        /// 是否计算总行数
        /// </summary>
        [DataMember]
        public bool IsGetTotalCount { get; set; }

        /// <summary>
        /// 总行数（由仓储填写）
        /// </summary>
        [DataMember]
        public int TotalCount { get; set; }

        public int GetSkipCountByPageIndex()
        {
            return (CurrentPage > 1 ? CurrentPage - 1 : 0) * PageSize;
        }
    }
}
