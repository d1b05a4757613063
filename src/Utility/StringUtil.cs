/*
 * Builds and checks character-format rules for edit fields, and offers string helpers for SQL
 * text, masking and character removal. GetCharacterType picks a CharacterType from a
 * DTOEditAttribute. GetValidateAtt passes that type through BuidValidateAtt and GetValidateRule to
 * produce a pattern/validationMessage attribute string. GetValidateMessage checks the same types
 * on the server with anchored patterns. Messages in both paths go through C.R before they are
 * returned. The remaining methods stand alone: keyword counting with WHERE rewriting, star
 * masking, removal of listed characters or sequences, and HTML encoding.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Allevik.FrameWorkCore.Utility
{
    using System.Web;

    using Allevik.FrameWorkCore.WebUI;
    using Allevik.FrameWorkCore.WebUI.AttributeTool;

    /// <summary>
    /// 操作相关帮助类
    /// </summary>
    public class StringUtil
    {

        #region 获取指定类型的验证规则

        /// <summary>
        /// 获取字符类型
        /// </summary>
        /// <param name="attr"></param>
        /// <returns></returns>
        public static CharacterType GetCharacterType(DTOEditAttribute attr)
        {
            // The flags are tested in a fixed order and the first true one wins. An attribute with
            // both ValidateIsMobile and ValidateSpecialCharacter set yields Mobile. The
            // attribute's own CharacterType applies only when all four flags are false.
            if (attr.ValidateIsEmail)
                return CharacterType.Email;
            else if (attr.ValidateIsMobile)
                return CharacterType.Mobile;
            else if (attr.ValidateIsPeriod)
                return CharacterType.Period;
            else if (attr.ValidateSpecialCharacter)
                return CharacterType.Code128;
            else return attr.CharacterType;
        }

        /// <summary>
        /// 获取验证条件
        /// </summary>
        /// <param name="attr"></param>
        /// <returns></returns>
        public static string GetValidateAtt(DTOEditAttribute attr)
        {
            var characterType = GetCharacterType(attr);
            return BuidValidateAtt(characterType);
        }

        /// <summary>
        /// 获取数据格式验证信息
        /// </summary>
        /// <param name="cType"></param>
        /// <param name="cellValue"></param>
        /// <returns></returns>
        public static string GetValidateMessage(CharacterType cType, string cellValue)
        {
            string validateMsg = string.Empty;

            //订单编号支持：字母数字-.()（）【】（中文括号）/_ 空格--"-"转义成"\-"，"."不需要转义
            // 数字：[0-9]           中文：\u4e00-\u9fa5        短横线：\-       小数点：\.      左右括号：\(\)      （）：\（\） 
            //  \/ 正斜杠        \_下划线     \s空格    \[ \]中括号     \【\】

            if (string.IsNullOrEmpty(cellValue)) return validateMsg;

            // Null or empty values return early with an empty message, so they pass every type,
            // including PostCode, which otherwise needs exactly six digits.
            switch (cType)
            {
                case CharacterType.Simple:
                    // The anchors and the * quantifier accept only letters and digits, so "ab12"
                    // passes and "ab-12" fails.
                    if (!Regex.IsMatch(cellValue, @"^[a-zA-Z0-9]*$"))
                    {
                        validateMsg = "请输入字母和数字";
                    }
                    break;
                case CharacterType.Email:
                    // This pattern is anchored at both ends, like the client pattern, which a
                    // browser applies to the whole value.
                    if (!Regex.IsMatch(cellValue, @"^([\w-]+(?:\.[\w-]+)*)@((?:[\w-]+\.)*\w[\w-]{0,66})\.([a-zA-Z]{2,6}(?:\.[a-zA-Z]{2})?)$"))
                    {
                        validateMsg = "邮箱格式错误";
                    }
                    break;
                case CharacterType.Mobile:
                    // Any mix of digits, hyphens and plus signs passes; the number of digits is
                    // not checked.
                    if (!Regex.IsMatch(cellValue, @"^[0-9\-\+]*$"))
                    {
                        validateMsg = "手机号码格式错误";
                    }
                    break;
                case CharacterType.Period:
                    // Every alternative is anchored at both ends, so the whole value must be one
                    // to three comma-separated "h:mm-h:mm" ranges, for example "9:00-18:00".
                    if (!Regex.IsMatch(cellValue, @"^(?:\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2})$"))
                    {
                        validateMsg = "时间段格式错误";
                    }
                    break;
                case CharacterType.Code39:
                    if (!Regex.IsMatch(cellValue, @"^[a-zA-Z0-9\-\.\s\+\%_]*$"))
                    {
                        validateMsg = "请输入字母数字短横线小数点";
                    }
                    break;
                case CharacterType.Code128:
                    if (!Regex.IsMatch(cellValue, @"^[a-zA-Z0-9\u4e00-\u9fa5\-\.\(\)\[\]\（\）\【\】\—\s\/_]*$"))
                    {
                        validateMsg = "请输入字母数字短横线中文小数点括号";
                    }
                    break;
                case CharacterType.Number:
                    if (!Regex.IsMatch(cellValue, @"^[0-9]*$"))
                    {
                        validateMsg = "请输入数字";
                    }
                    break;
                case CharacterType.PostCode:
                    if (!Regex.IsMatch(cellValue, @"^\d{6}$"))
                    {
                        validateMsg = "邮编错误";
                    }
                    break;
                case CharacterType.Complex:
                    // No regex is used here; only an ASCII comma is rejected, so a full-width "，"
                    // passes.
                    if (cellValue.Contains(","))
                    {
                        validateMsg = "不能输入逗号";
                    }
                    break;

                // Any other type leaves the message empty, so the value passes.
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(validateMsg))
            {
                return C.R(validateMsg);
            }

            return validateMsg;
        }
        /// <summary>
        /// 根据字符类型返回验证串
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public static string BuidValidateAtt(CharacterType character)
        {

            // Complex gets no attribute string, even though GetValidateRule has a comma-free
            // pattern for it. Commas in Complex fields are therefore not caught by these client
            // attributes.
            if (character != CharacterType.Complex)
            {
                var rule = StringUtil.GetValidateRule(character);
                // For Number this gives " pattern='[0-9]*' validationMessage='…' ". The leading
                // and trailing spaces let the result be joined directly with other attribute text.
                return string.Format(" pattern='{0}' validationMessage='{1}' ", rule.Pattern, rule.ValidationMessage);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 根据电话号码获取语种，现在客户端不上传标准语种
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string GetLanguageByPhone(string phone)
        {
            // phone must not be null, because StartsWith on null throws. For example,
            // "+85291234567" gives "zh-hk". Any value without the two listed prefix pairs,
            // including an empty string, falls back to "zh-cn".
            if (phone.StartsWith("00852") || phone.StartsWith("+852"))
            {
                return "zh-hk";
            }
            else if (phone.StartsWith("0084") || phone.StartsWith("+84"))
            {
                return "vi";
            }
            else
            {
                return "zh-cn";
            }
        }
        /// <summary>
        /// 获取验证
        /// </summary>
        /// <param name="cType"></param>
        /// <returns></returns>
        public static ValidateRule GetValidateRule(CharacterType cType)
        {
            var pattern = string.Empty;
            var validationMessage = string.Empty;
            switch (cType)
            {
                case CharacterType.Simple:
                    pattern = "[a-zA-Z0-9]*";
                    validationMessage = "请输入字母和数字";
                    break;
                case CharacterType.Code128:
                    pattern = @"[a-zA-Z0-9\u4e00-\u9fa5\-\.\s\_\/\(\)\（\）\[\]\【\】]*";
                    validationMessage = "请输入字母数字短横线中文小数点括号";
                    break;
                case CharacterType.Code39:
                    pattern = @"[a-zA-Z0-9\-\.\s\_\+\%]*";
                    validationMessage = "请输入字母数字短横线小数点";
                    break;
                case CharacterType.Complex:
                    pattern = @"[^\,]*";
                    validationMessage = "不能输入逗号";
                    break;
                case CharacterType.Email:
                    // This is a regular string literal, so each \\ becomes one backslash. The
                    // resulting text equals the Email pattern in GetValidateMessage without its ^
                    // and $ anchors.
                    pattern = "([\\w-]+(?:\\.[\\w-]+)*)@((?:[\\w-]+\\.)*\\w[\\w-]{0,66})\\.([a-zA-Z]{2,6}(?:\\.[a-zA-Z]{2})?)";
                    validationMessage = "邮箱格式错误";
                    break;
                case CharacterType.Mobile:
                    pattern = @"[0-9\-\+]*";
                    validationMessage = "手机号码格式错误";
                    break;
                case CharacterType.Period:
                    // Hours take one or two digits and minutes exactly two.
                    // "9:00-18:00,19:00-21:30" matches the second alternative.
                    pattern = @"\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}";
                    validationMessage = "时间段格式错误";
                    break;
                case CharacterType.Number:
                    pattern = "[0-9]*";
                    validationMessage = "请输入数字";
                    break;
                case CharacterType.PostCode:
                    pattern = @"\d{6}";
                    validationMessage = "邮编错误";
                    break;
                // Unlisted types get an empty pattern and message, which BuidValidateAtt still
                // writes out as empty attributes.
                default:
                    pattern = "";
                    validationMessage = "";
                    break;
            }

            validationMessage = C.R(validationMessage);

            return new ValidateRule()
            {
                Pattern = pattern,
                ValidationMessage = validationMessage,
                CharacterType = cType
            };
        }

        #endregion

        /// <summary>
        /// Counts non-overlapping, case-insensitive occurrences of dest as a space-delimited word,
        /// and returns -1 when either argument is null or empty. The count comes from how much src
        /// shrinks when every " dest " is removed. For "select a from t where x in (select b from u
        /// where y=1)" and "where", the 7-character " where " is removed twice, the text shrinks by
        /// 14, and the result is 2. A word at either end or next to a bracket has no surrounding
        /// space and is not counted.
        /// </summary>
        public static int GetEchoNum(string src, string dest)
        {
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(dest))
                return -1;
            string sStr = src.ToLower();
            string dStr = " " + dest.ToLower() + " ";
            int count = (sStr.Length - sStr.Replace(dStr, "").Length) / dStr.Length;
            return count;
        }
        /// <summary>
        /// When the SQL has more space-delimited WHEREs than FROMs, the last WHERE becomes AND. For
        /// example, "SELECT * FROM t WHERE a=1 WHERE b=2" counts 2 WHEREs and 1 FROM, so it becomes
        /// "SELECT * FROM t WHERE a=1 AND b=2". Null or empty input is returned unchanged.
        /// </summary>
        public static string ProcessSQL(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            // The added space lets GetEchoNum, which counts only space-delimited words, see a
            // WHERE that is directly followed by a bracket.
            sql = sql.Replace("WHERE(", "WHERE (");
            int whereCount = GetEchoNum(sql, "WHERE");
            int fromCount = GetEchoNum(sql, "FROM");
            // Only upper-case "WHERE" is located and replaced from here on, while the counts above
            // ignore case.
            int idx = sql.LastIndexOf("WHERE");
            // The SQL is left unchanged when there is no upper-case WHERE or the counts are equal.
            // For example, a query with a subquery that has its own WHERE counts 2 and 2.
            if (idx == -1 || (whereCount == fromCount&&fromCount!=-1))
            {

                return sql;
            }
            string part1 = sql.Substring(0, idx);
            string part2 = sql.Substring(idx);
            // part2 starts at the last upper-case WHERE and contains no other, so exactly one
            // WHERE becomes AND and the text before it is untouched.
            sql = part1 + part2.Replace("WHERE", "AND");
            return sql;
        }

        /// <summary>
        /// 将指定的字符串替换为星号
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceWithStar(string content)
        {
            string result = "";
            if (content == null)
            {
                content = "";
            }
            // Length picks how many characters stay visible at each end. The regexes use \S, so
            // whitespace is kept and breaks runs: "ab cd" (length 5) becomes "a* c*".
            int contentLen = content.Length;
            // Zero or one character, including null input, masks to a single "*".
            if (contentLen <= 1)
            {
                result = "*";
            }
            else if (contentLen == 2)
            {
                // \S{0} always matches, so each non-space character followed by another non-space
                // is starred: "ab" gives "*b".
                result = replaceAction(content, @"(?<=\S{0})\S(?=\S{1})");
            }
            else if (contentLen >= 3 && contentLen <= 6)
            {
                // Each non-space character preceded by a non-space is starred: "abcd" gives
                // "a***".
                result = replaceAction(content, @"(?<=\S{1})\S(?=\S{0})");
            }
            else if (contentLen >= 7 && contentLen <= 9)
            {
                // One leading and two trailing characters are kept: "abcdefg" gives "a****fg".
                result = replaceAction(content, @"(?<=\S{1})\S(?=\S{2})");
            }
            else if (contentLen >= 10)
            {
                // Two leading and three trailing characters are kept: "abcdefghij" gives
                // "ab*****hij".
                result = replaceAction(content, @"(?<=\S{2})\S(?=\S{3})");
            }
            return result;
        }
        /// <summary>
        /// 执行替换操作
        /// </summary>
        /// <param name="content"></param>
        /// <param name="regular"></param>
        /// <returns></returns>
        private static string replaceAction(string content, string regular)
        {
            // Lookarounds test the original input, not earlier replacements, so starring one
            // character does not stop its neighbour from matching.
            return Regex.Replace(content, regular, "*");
        }
        /// <summary>
        /// 替换content中的特殊字符串
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceSpecialCharacter(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // Each alternative is a single character, so every listed ASCII or full-width
                // punctuation mark is deleted: "a.b(c)" becomes "abc". Letters, digits, spaces,
                // hyphens, underscores and plus signs are kept.
                string sql_inj = "%|\\`|\\~|\\!|\\@|\\#|\\$|\\^|\\&|\\*|\\(|\\)|\\=|\\{|\\}|\\:|\\;|\\,|\\\\|\\[|\\]|\\.|\\<|\\>|\\/|\\?|【|】|‘|；|：|”|“|'|。|，|、|？";
                content = Regex.Replace(content, sql_inj, string.Empty, RegexOptions.IgnoreCase);
            }
            return content;
        }
        /// <summary>
        /// SQL注入处理
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceSQLInject(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // This pass deletes every single quote, every "%27" and every "--", so
                // "O'Brien--x" becomes "OBrienx".
                string sql_inj =  "(\\%27)|(\\')|(\\-\\-)";
                content = Regex.Replace(content, sql_inj, string.Empty, RegexOptions.IgnoreCase);
                string sql_inj1 = "((\\%27)|(\\'))\\s*((\\%6F)|o|(\\%4F))((\\%72)|r|(\\%52))";
                content = Regex.Replace(content, sql_inj1, string.Empty, RegexOptions.IgnoreCase);
                // Removes leading whitespace plus "exec", one or more spaces or plus signs, and a
                // word starting with sp or xp, in any letter case. For example, "a exec sp_who"
                // becomes "a".
                string sql_inj3 = "\\s+exec(\\s|\\+)+(s|x)p\\w+";
                content = Regex.Replace(content, sql_inj3, string.Empty, RegexOptions.IgnoreCase);
            }
            return content;
        }

        /// <summary>
        /// XSS跨站攻击处理
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceXSSInject(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // Null or empty input is returned as is. Anything else is HTML-encoded, so "<b>"
                // becomes "&lt;b&gt;".
                content = HttpUtility.HtmlEncode(content);
            }
            return content;
        }
    }
}
