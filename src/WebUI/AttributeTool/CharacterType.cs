namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 字符类型，例如：邮箱，手机号，年月等
    /// </summary>
    public enum CharacterType
    {
        /// <summary>
        /// 无规则（DTOEditAttribute的默认值）
        /// </summary>
        None = 0,
        /// <summary>
        /// 不限制，与None相同
        /// </summary>
        Unlimited = None,
        /// <summary>
        /// 字母和数字
        /// </summary>
        Simple,
        /// <summary>
        /// 邮箱
        /// </summary>
        Email,
        /// <summary>
        /// 手机号
        /// </summary>
        Mobile,
        /// <summary>
        /// 时间段
        /// </summary>
        Period,
        /// <summary>
        /// 字母数字短横线小数点
        /// </summary>
        Code39,
        /// <summary>
        /// 字母数字短横线中文小数点括号
        /// </summary>
        Code128,
        /// <summary>
        /// 数字
        /// </summary>
        Number,
        /// <summary>
        /// 邮编
        /// </summary>
        PostCode,
        /// <summary>
        /// 不能输入逗号
        /// </summary>
        Complex
    }
}
