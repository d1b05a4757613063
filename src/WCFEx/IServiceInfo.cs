/*
 * Declares the single Close operation a service handle exposes.
 */
namespace Allevik.FrameWorkCore.WCFEx
{
    /// <summary>
    /// 服务信息，Close时交回或关闭通道工厂
    /// </summary>
    public interface IServiceInfo
    {
        void Close();
    }
}
