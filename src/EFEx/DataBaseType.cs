/*
 * Names the supported database engines, with None explicitly set to zero.
 */
namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DataBaseType
    {
        MySQL = 1,
        SqlServer = 2,
        Oracle = 3,
        None=0
    }
    
}
