/*
 * Minimal JSON reply: a success flag plus a payload of any type in Msg.
 */
namespace Allevik.FrameWorkCore.CommonModels
{
    #region JSON结构体
    public class SimpleJsonData
    {
        /// <summary>
        /// 返回成功还是失败
        /// </summary>
        public bool Flag { get; set; }

        /// <summary>
        /// 返回的json格式数据
        /// </summary>
        public object Msg { get; set; }
    }
    #endregion
}
