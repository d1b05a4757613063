/*
 * Appends a tenant equality condition to the search's QueryModel items when the entity type has a
 * public TTID property and a user is logged in; otherwise the parameters stay unchanged.
 */
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 强制过滤条件
    /// </summary>
    public static class ForceFilterCondition
    {
        /// <summary>
        /// 按租户机制进行过滤：T 有 TTID 属性且有登录用户时，加上 TTID 等于当前租户的条件
        /// </summary>
        public static void FilterByTenant<T>(SearchParameters searchParameters)
        {
            if (typeof(T).GetProperty("TTID") != null && UserContext.IsLogin())
            {
                searchParameters.QueryModel.Items.Add(new ConditionItem("TTID", QueryMethod.Equal, UserContext.GetLoginUser().TTID));
            }
        }
    }
}
