namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库操作事件委托
    /// </summary>
    public delegate void DbContextComplateEventArgs(object sender);
}
