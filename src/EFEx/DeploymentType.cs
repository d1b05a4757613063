/*
 * Distinguishes pool from global deployment; neither member is zero, the enum's default.
 */
namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 部署类型
    /// </summary>
    public enum DeploymentType
    {
        Pool = 1,
        Global = 2
    }
}
