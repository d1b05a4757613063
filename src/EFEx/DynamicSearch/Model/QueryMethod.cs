namespace Allevik.FrameWorkCore.EFEx.DynamicSearch.Model
{
    /// <summary>
    /// 查询方式（JSON 以数字传入，故值固定）
    /// </summary>
    public enum QueryMethod
    {
        /// <summary>
        /// 等于
        /// </summary>
        Equal = 0,
        /// <summary>
        /// 在数组中（SQL IN）
        /// </summary>
        StdIn = 1
    }
}
