/*
 * Marks an entity save as create, update or delete, with None at zero.
 */
namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// Action操作类型
    /// </summary>
    public enum SaveAction
    {
        Create = 1,
        Update = 2,
        Delete = 3,
        None = 0,
    }
}
