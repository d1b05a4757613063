using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 查询参数：分页信息 + 查询条件
    /// </summary>
    [Serializable, DataContract]
    public class SearchParameters
    {
        public SearchParameters()
        {
            // Both start non-null, so callers can use nested initializers and QueryModel.Items.Add.
            PageInfo = new PageInfo();
            QueryModel = new QueryModel();
        }

        [DataMember]
        public PageInfo PageInfo { get; set; }

        [DataMember]
        public QueryModel QueryModel { get; set; }
    }
}
