namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// WebDataHub-业务核心处理模块
    /// </summary>
    public class DataHubManager
    {


    }
}
