/*
 * Validation settings for an input field: a custom regular expression with its error message, a
 * predefined CharacterType rule, a required flag and a maximum length; the boolean flags marked
 * obsolete point to CharacterType instead.
 */
using System; 
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI
{
    public class ValidateRule
    {
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool IsPeriod { get; set; } = false;//UDF关键字  true:不能带小数点  false:能带小数点  
         
        /// <summary>
        /// 自定义验证正则表达式  默认为数字
        /// </summary>
        public string Pattern { get; set; } 
         
        /// <summary>
        /// 验证错误提示语
        /// </summary>
        public string ValidationMessage { get; set; }

        /// <summary>
        /// 可用于进行验证的预定义规则类型
        /// </summary>
        public CharacterType CharacterType { get; set; }

        /// <summary>
        /// Required and MaxLength are public fields rather than properties, unlike Pattern and
        /// CharacterType.
        /// </summary>
        public bool Required = false;//UDF关键字：true必填  false非必填
        public int MaxLength = 0;//UDF关键字：0不限制最大长度  其他具体数字限制最大长度

        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool IsMobile = false;

        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool IsEmail = false;

        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool DisableSpecialCharacter = false;
    }
}
