/*
 * Supplies a naming convention whose splitting regex matches a whole member name as one part and
 * returns it unchanged, so members are paired by their names as written.
 */
using System.Text.RegularExpressions;
using AutoMapper;

namespace Allevik.FrameWorkCore.EFEx
{
    public static class AutoMapperTool
    {
        /// <summary>
        /// 成员名整体匹配（不按 PascalCase 拆分），即按原名映射
        /// </summary>
        public class MyConvention : INamingConvention
        {
            public Regex SplittingExpression { get; } = new Regex(@"^.+$");

            public string SeparatorCharacter
            {
                get { return string.Empty; }
            }

            public string ReplaceValue(Match match)
            {
                return match.Value;
            }
        }
    }
}
