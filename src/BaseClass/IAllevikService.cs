namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// Rest服务定义主访问接口（无成员，AllevikMiddleware 通过它取得 AllevikService）
    /// </summary>
    public interface IAllevikService
    {
    }
}
