/*
 * Expands template text holding qt expressions such as @exp(md5(response[0].yfb)) into computed
 * values. GetArgs drives it: it drops control whitespace and swaps @foreach blocks for placeholder
 * keys, then computes their outermost blocks. Next, GetExpValue repeatedly cuts out the first
 * outermost @exp(...) and hands it to GetWord, and finally every entry of the shared variable
 * dictionary is substituted. GetWord computes the innermost calls first through the getExpression
 * factory, parks each result in that dictionary under a fresh "@con"+GUID key, and reruns until no
 * call matches. The EncryptQtExpression subclasses split a call into parameters and a value,
 * resolve response[n].path references against earlier responses, then apply AES, Base64 or no
 * transform.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 支持qt表达式
    /// 如：
    /// {
    /// "@exp(md5(response[0].yfb))":"123"
    /// }
    /// </summary>
    public class ExpressionParser
    {
        #region 表达式关键字常量
        /// <summary>
        /// getExpression compares these keywords, each followed by "(", against the lowered
        /// expression, so "MD5(x)" also selects md5.
        /// </summary>
        public const string expr = "exp";
        public const string md5 = "md5";
        public const string d_md5 = "d_md5";
        public const string aes = "aes";
        public const string d_aes = "d_aes";
        public const string sha = "sha";
        public const string d_sha = "d_sha";
        public const string base64 = "base64";
        public const string d_base64 = "d_base64";
        public const string des = "des";
        public const string d_des = "d_des";
        public const string thr3des = "3des";
        public const string d_3des = "d_3des";
        public const string url_encode = "urlencode";
        public const string md5_base64 = "md5base64";
        public const string exp_foreach = "@foreach";
        public const string qt_time = "now";
        public const string con = "@con";
        public const string EXP = "@exp";
        #endregion


        /// <summary>
        /// getExpression tries these names in this order; GetWord also joins them with spaces into
        /// one regex character class, so its pattern allows any run of their characters, or spaces,
        /// before "(".
        /// </summary>
        static string[] exps = new string[]
        { expr,EXP, md5_base64, url_encode,qt_time, md5, d_md5, aes, d_aes, sha, d_sha, base64,
                    d_base64, des, d_des, thr3des, d_3des, exp_foreach };
        static string pattern = @"@foreach\s{0,}\(.*?\)\s{0,}@{(?![\S\s]*?@foreach)[\S\s]*?@}";
        /// <summary>
        /// Factory for one call: picks the first keyword whose name plus "(" starts the lowered
        /// expression and builds the matching IQtExpression; keywords with empty cases, and text
        /// matching no keyword, leave the result null.
        /// </summary>
        private static IQtExpression getExpression(string expression, RequestContext currentRequest, RequestCollenction requests, Dictionary<string, object> varDic)
        {
            string currname = null;

            foreach (string str in exps)
            {
                if (expression.ToLower().StartsWith(str + "("))
                {
                    currname = str;
                    break;
                }
            }

            IQtExpression result = null;

            switch (currname)
            {
                // @exp passes true, but ExpressionQtExpression returns the resolved text whichever
                // way the flag is set.
                case EXP:
                    result = new ExpressionQtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                // The flag is true for md5 and false for d_md5; the aes, sha and base64 pairs
                // follow the same rule, and for AES and Base64 it picks DoEncrypt or DoDecipher in
                // EncryptQtExpression.Compute.
                case md5:
                    result = new MD5QtExpression(currname == md5, currentRequest, expression, requests, varDic);
                    break;
                case d_md5:
                    result = new MD5QtExpression(currname == md5, currentRequest, expression, requests, varDic);
                    break;
                case aes:
                    result = new AESQtExpression(currname == aes, currentRequest, expression, requests, varDic);
                    break;
                case d_aes:
                    result = new AESQtExpression(currname == aes, currentRequest, expression, requests, varDic);
                    break;
                case sha:
                    result = new SHAQtExpression(currname == sha, currentRequest, expression, requests, varDic);
                    break;
                case d_sha:
                    result = new SHAQtExpression(currname == sha, currentRequest, expression, requests, varDic);
                    break;
                case base64:
                    result = new Base64QtExpression(currname == base64, currentRequest, expression, requests, varDic);
                    break;
                case d_base64:
                    result = new Base64QtExpression(currname == base64, currentRequest, expression, requests, varDic);
                    break;
                case des:
                    break;
                case d_des:
                    break;
                case thr3des:
                    break;
                case d_3des:
                    break;
                case qt_time:
                    result = new TimeExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case url_encode:
                    result = new UrlEncode(true, currentRequest, expression, requests, varDic);
                    break;
                case md5_base64:
                    result = new MD5Base64QtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case "@ifnull":
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// 处理表达式
        /// </summary>
        /// <param name="args"></param>
        /// <param name="currRequest"></param>
        /// <param name="requests"></param>
        /// <param name="varConst"></param>
        /// <returns></returns>
        public static string GetExpValue(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst)
        {
            // Works one outermost @exp(...) at a time, then recurses until none is left or a pass
            // replaces nothing (GetWord leaves e.g. a literal holding "=" or a space as it is).
            string parStr = getExpressionSentence(args);
            if (string.IsNullOrEmpty(parStr))
                return args;
            string replaceStr = GetWord(parStr, currRequest, requests, ref varConst);
            if (replaceStr == parStr)
                return args;
            // Replace swaps every copy of the sentence, so identical @exp(...) texts are computed
            // once per pass; the keys GetWord stored in varConst stay there for the final
            // substitution in GetArgs.
            args = args.Replace(parStr, replaceStr);
            LogEx.LogInfo(string.Format("本次表达式替换结果:{0}", args));
            return GetExpValue(args, currRequest, requests, ref varConst);
        }

        public static string GetArgs(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst)
        {
            // Carriage returns, line feeds, tabs and vertical tabs are removed, not turned into
            // spaces, so a call written across lines becomes one run that GetWord's argument
            // class, which holds no whitespace, can match; ordinary spaces stay.
            args = args.Replace("\r", "");
            args = args.Replace("\n", "");
            args = args.Replace("\t", "");
            args = args.Replace("\v", "");
            args = foreachExp(args, currRequest, requests, ref varConst);
            args = GetExpValue(args, currRequest, requests, ref varConst);
            // Each key is replaced wherever it occurs, in dictionary enumeration order.
            foreach (var cons in varConst)
                args = args.Replace(cons.Key, cons.Value.ToString());

            return args;
        }
        /// <summary>
        /// 获取表达式
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static string getExpressionSentence(string expression)
        {
            if (expression.IndexOf(EXP) < 0 || expression.IndexOf("(") < 0 || expression.IndexOf(")") < 0)
                return null;

            Stack<ComboxClass<int, string>> stack = new Stack<ComboxClass<int, string>>();
            for (int i = 0; i < expression.Length; i++)
            {
                switch (expression[i])
                {
                    case '@':
                        // At least one character must follow "@exp", so a trailing "@exp" pushes
                        // no marker.
                        if (i + EXP.Length < expression.Length)
                        {
                            var chars = expression.Substring(i, EXP.Length);
                            if (chars == EXP)
                                stack.Push(new ComboxClass<int, string>() { v1 = i, v2 = EXP });
                        }
                        break;
                    case '(':
                        stack.Push(new ComboxClass<int, string>() { v1 = i, v2 = expression[i].ToString() });
                        break;
                    case ')':
                        if (stack.Count > 0)
                        {
                            var pop = stack.Pop();
                            // When this ")" closes the last open entry, no @exp encloses it and
                            // scanning goes on; a ")" met with an empty stack is ignored.
                            if (stack.Count < 1)
                                break;
                            var peek = stack.Peek();
                            // An @exp marker right under the closed "(" completes that call; it is
                            // returned only if nothing is open around it, so a nested @exp(...)
                            // stays inside its enclosing one.
                            if (peek.v2 == EXP)
                            {
                                stack.Pop();
                                if (stack.Count < 1)
                                    return expression.Substring(peek.v1, i - peek.v1 + 1);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return null;
        }
        /// <summary>
        /// 获取表达式
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        private static string getForeachExp(string exp)
        {
            if (exp.IndexOf(exp_foreach) < 0 || (exp.IndexOf(@"@{") < 0 && exp.IndexOf(@"@}") < 0))
                return null;

            Stack<ComboxClass<int, string>> stack = new Stack<ComboxClass<int, string>>();
            for (int i = 0; i < exp.Length; i++)
            {
                char c1 = exp[i];

                switch (c1)
                {
                    case '@':
                        //小于最后一个索引时
                        if (i + 1 < exp.Length)
                        {
                            switch (exp[i + 1])
                            {
                                case '{':
                                    stack.Push(new ComboxClass<int, string>() { v1 = i, v2 = exp[i].ToString() + exp[i + 1].ToString() });
                                    break;
                                case '}':
                                    ComboxClass<int, string> last = null;

                                    while (true)
                                    {
                                        // Entries above the @foreach, its "@{" and any nested
                                        // openers, are discarded; last ends as the entry popped
                                        // just before it, normally that block's "@{", and last.v1
                                        // + 2 skips those two characters.
                                        var pop = stack.Pop();
                                        if (pop.v2 == exp_foreach)
                                        {
                                            if (stack.Count < 1)
                                            {
                                                var foreachAndStatement = exp.Substring(last.v1 + 2, (i - last.v1 - 2));
                                                if (foreachAndStatement.IndexOf(exp_foreach) > -1)
                                                    //说明中间还嵌套有@foreach,且上一级不是完整的结构
                                                    return getForeachExp(foreachAndStatement);
                                                return exp.Substring(pop.v1, i - pop.v1 + 2);
                                            }
                                            // A closed block nested inside another is passed over
                                            // here; the close of the outer block decides what is
                                            // returned.
                                            break;
                                        }
                                        else
                                            last = pop;
                                    }
                                    break;
                                case 'f':
                                    // "@f" counts as @foreach only when all eight characters of
                                    // "@foreach" fit in the text and match.
                                    var nextindex = i + exp_foreach.Length - 1;
                                    if (nextindex < exp.Length)
                                    {
                                        var chars = exp.Substring(i, exp_foreach.Length);
                                        if (chars == exp_foreach)
                                            stack.Push(new ComboxClass<int, string>() { v1 = i, v2 = chars });
                                    }
                                    break;
                            }

                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text inside the first top-level parentheses, nested pairs included:
        /// "md5(a(b)c)d" gives "a(b)c". Null or empty input, or no closing ")", gives null.
        /// </summary>
        public static string getBracketsInnerText(string expstr)
        {
            if (string.IsNullOrEmpty(expstr)) return null;
            Stack<ComboxClass<string, int>> stack = new Stack<ComboxClass<string, int>>();
            for (int i = 0; i < expstr.Length; i++)
            {
                switch (expstr[i])
                {
                    case '(':
                        stack.Push(new ComboxClass<string, int>() { v1 = expstr[i].ToString(), v2 = i });
                        break;
                    case ')':
                        var popitem = stack.Pop();
                        if (stack.Count < 1)
                        {
                            return expstr.Substring(popitem.v2 + 1, i - popitem.v2 - 1);
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// 处理循环表达式遍历object &array
        /// </summary>
        /// <param name="args"></param>
        /// <param name="currRequest"></param>
        /// <param name="requests"></param>
        /// <param name="varConst"></param>
        /// <returns></returns>
        private static string foreachExp(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst)
        {
            Dictionary<string, ForeachQtExpression> foreachQtDic = new Dictionary<string, ForeachQtExpression>();
            args = getForeachDic(args, currRequest, requests, ref varConst, ref foreachQtDic);

            //排重处理
            Dictionary<string, ForeachQtExpression> exps = new Dictionary<string, ForeachQtExpression>();
            foreach (var f in foreachQtDic)
            {
                ForeachQtExpression fe = null;
                if (f.Value.ParentForeach == null)
                    fe = f.Value;
                else
                    fe = getParentForeach(f.Value);
                if (!exps.ContainsKey(fe.Id))
                    exps.Add(fe.Id, fe);
            }


            foreach (var foreachQtExp in exps)
            {
                foreachQtExp.Value.Each();
                string itemvalue = foreachQtExp.Value.Compute();
                args = args.Replace(foreachQtExp.Key, itemvalue);
            }
            return args;
        }

        /// <summary>
        /// 处理循环表达式
        /// </summary>
        /// <param name="args"></param>
        /// <param name="currRequest"></param>
        /// <param name="requests"></param>
        /// <param name="varConst"></param>
        /// <param name="qtDic"></param>
        /// <returns></returns>
        private static string getForeachDic(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst, ref Dictionary<string, ForeachQtExpression> qtDic)
        {
            var exp = getForeachExp(args);
            if (string.IsNullOrEmpty(exp))
                return args;

            var replaceKey = con + Guid.NewGuid().ToString("N");
            ForeachQtExpression foreachExp = new ForeachQtExpression(currRequest, exp, requests, varConst, qtDic, replaceKey);

            qtDic.Add(replaceKey, foreachExp);
            args = args.Replace(exp, replaceKey);
            return getForeachDic(args, currRequest, requests, ref varConst, ref qtDic);
        }


        /// <summary>
        /// 获取最外层父节点
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        private static ForeachQtExpression getParentForeach(ForeachQtExpression current)
        {
            if (current.ParentForeach != null)
            {
                current = current.ParentForeach;
                return getParentForeach(current);
            }
            return current;
        }
        /// <summary>
        /// 获取单词
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetWord(string s, RequestContext currentRequest, RequestCollenction requests, ref Dictionary<string, object> dic)
        {
            string pattern = @"[^\( ^\+ ^,][" + string.Join(" ", exps) + @"]*?\([\w\d,\+\[\]\.\-\@]*?\)";
            string result = s;

            MatchCollection matchs = Regex.Matches(result, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // Base case: once nothing matches, every dic key is replaced by its value. Example:
            // "@exp(md5(response[0].yfb))" first matches "md5(response[0].yfb)" and becomes
            // "@exp(@conK1)". The second pass matches that whole call, and its
            // ExpressionQtExpression swaps @conK1 for the value through replaceVar, leaving
            // "@conK2". The third pass matches nothing and returns K2's value.
            if (matchs.Count < 1)
            {
                if (dic != null && dic.Count > 0)
                {
                    foreach (var item in dic)
                    {
                        result = result.Replace(item.Key, item.Value.ToString());
                    }
                }
                return result;
            }

            foreach (Match match in matchs)
            {
                // Each match gets a fresh key, a null result is stored as "", and Replace swaps
                // every copy of the match text for that key.
                var replaceKey = con + Guid.NewGuid().ToString("N");
                var expvalue = GetStringExp(match.Value, currentRequest, requests, dic) ?? "";
                if (dic.ContainsKey(replaceKey))
                    dic[replaceKey] = expvalue;
                else
                    dic.Add(replaceKey, expvalue);
                result = result.Replace(match.Value, replaceKey);
            }

            result = GetWord(result, currentRequest, requests, ref dic);
            return result;
        }
        /// <summary>
        /// 获取表达式
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="currentRequest"></param>
        /// <param name="requests"></param>
        /// <param name="varDic"></param>
        /// <returns></returns>
        private static string GetStringExp(string expression, RequestContext currentRequest, RequestCollenction requests, Dictionary<string, object> varDic)
        {
            var exp = getExpression(expression, currentRequest, requests, varDic);
            return exp.compute();
        }
    }

    /// <summary>
    /// AES with a 128-bit key and block. The argument form is
    /// "aes(password,cipherMode,paddingMode[,iv],value)", with "d_aes(...)" for the reverse. The
    /// constructor strips the keyword, its "(" and the final ")", so "aes(k,ECB,PKCS7,hi)" leaves
    /// "k,ECB,PKCS7,hi".
    /// </summary>
    public class AESQtExpression : EncryptQtExpression
    {
        public AESQtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            int len = "aes(".Length;
            if (!encrypt)
                len = "d_des(".Length;
            OptExperession = OrgExperession.Substring(len, OrgExperession.Length - len - ")".Length);
        }

        /// <summary>
        /// v1 holds the parameters and v2 the text; fewer than three parameters or empty text gives
        /// "", and an optional fourth parameter is the IV.
        /// </summary>
        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            if (deciphertext.v1 == null || deciphertext.v1.Length < 3)
                return "";
            if (string.IsNullOrEmpty(deciphertext.v2))
                return "";
            else
                return AESDecrypt(deciphertext.v2, deciphertext.v1[0], deciphertext.v1[1], deciphertext.v1[2], deciphertext.v1.Length > 3 ? deciphertext.v1[3] : null);
        }

        /// <summary>
        /// Same parameter rule as DoDecipher; the result is the Base64 of the ciphertext.
        /// </summary>
        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            if (ciphertext.v1 == null || ciphertext.v1.Length < 3)
                return "";
            if (string.IsNullOrEmpty(ciphertext.v2))
                return "";
            else
                return AESEncrypt(ciphertext.v2, ciphertext.v1[0], ciphertext.v1[1], ciphertext.v1[2], ciphertext.v1.Length > 3 ? ciphertext.v1[3] : null);
        }


        /// <summary>
        /// Encrypts the UTF-8 bytes of the text and returns Base64. The key is the UTF-8 bytes of
        /// password in a 16-byte array: "abc" fills 3 bytes and leaves 13 zero, and a multi-byte
        /// character can be cut at byte 16.
        /// </summary>
        private string AESEncrypt(string ciphertext, string password, string cipherMode, string paddingMode, string iv = null)
        {
            System.Security.Cryptography.RijndaelManaged rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
            
            // Mode and padding come from name strings; unrecognised names fall back to CBC and
            // PKCS7.
            rijndaelManaged.Mode = CipherModeParser(cipherMode);
            rijndaelManaged.Padding = PaddingModeParser(paddingMode);

            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;

            byte[] encryptKey = System.Text.Encoding.UTF8.GetBytes(password);
            //长度不足128bit 补0，超过的部分舍弃
            byte[] tempKey = new byte[16];
            int len = encryptKey.Length;
            if (len > tempKey.Length)
            {
                len = tempKey.Length;
            }
            System.Array.Copy(encryptKey, tempKey, len);
            rijndaelManaged.Key = tempKey;
            // Without an IV a zero IV is used, as in AESDecrypt, so the text can be decrypted.
            // An IV whose UTF-8 bytes are not 16 long throws.
            if (!string.IsNullOrEmpty(iv))
            {
                byte[] initVector =System.Text.Encoding.UTF8.GetBytes(iv);
                rijndaelManaged.IV = initVector;
            }
            else rijndaelManaged.IV = new byte[16];
            //生成加密器实例
            System.Security.Cryptography.ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor();
            //要加密的字符串
            byte[] toEncryptedStringBytes = System.Text.Encoding.UTF8.GetBytes(ciphertext);
            //获取加密后的二进制数据
            byte[] encryptyStringBytes = encryptor.TransformFinalBlock(toEncryptedStringBytes, 0, toEncryptedStringBytes.Length);
            //将加密后的二进制数据转换为字符串
            return Convert.ToBase64String(encryptyStringBytes);
        }


        /// <summary>
        /// Inverse of AESEncrypt with the same key and IV rules: it Base64-decodes the input,
        /// decrypts it and reads the bytes as UTF-8. Invalid Base64 or wrong padding throws, and
        /// Compute turns that into "".
        /// </summary>
        private string AESDecrypt(string text, string password, string cipherMode, string paddingMode, string iv = null)
        {
            System.Security.Cryptography.RijndaelManaged rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
            rijndaelManaged.Mode = CipherModeParser(cipherMode);
            rijndaelManaged.Padding = PaddingModeParser(paddingMode);

            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;
            //解密字符串数组
            byte[] encryptedStringBytes = Convert.FromBase64String(text);
            byte[] encryptKey = System.Text.Encoding.UTF8.GetBytes(password);
            //长度不足128bit 补0，超过的部分舍弃
            byte[] tempKey = new byte[16];
            int len = encryptKey.Length;
            if (len > tempKey.Length)
            {
                len = tempKey.Length;
            }
            Array.Copy(encryptKey, tempKey, len);
            rijndaelManaged.Key = tempKey;
            if (!string.IsNullOrEmpty(iv))
            {
                byte[] initVector = System.Text.Encoding.UTF8.GetBytes(iv);
                rijndaelManaged.IV = initVector;
            }
            else rijndaelManaged.IV = new byte[16];

            //生成一个解密器
            System.Security.Cryptography.ICryptoTransform transform = rijndaelManaged.CreateDecryptor();

            //解密
            byte[] decryptedData = transform.TransformFinalBlock(encryptedStringBytes, 0, encryptedStringBytes.Length);

            //返回解密数据的字符串
            return System.Text.Encoding.UTF8.GetString(decryptedData);
        }


        /// <summary>
        /// Enum.TryParse is case-sensitive here, so "ECB" parses but "ecb", null or an unknown name
        /// gives CBC, not ECB.
        /// </summary>
        private System.Security.Cryptography.CipherMode CipherModeParser(string cipherMode)
        {
            System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.CBC;
            if (!Enum.TryParse(cipherMode, out mode))
                mode = System.Security.Cryptography.CipherMode.CBC;
            return mode;
        }

        /// <summary>
        /// Same rule for padding: "None" parses, while "none" or an unknown name gives PKCS7.
        /// </summary>
        private System.Security.Cryptography.PaddingMode PaddingModeParser(string paddingMode)
        {
            System.Security.Cryptography.PaddingMode mode = System.Security.Cryptography.PaddingMode.PKCS7;
            if (!Enum.TryParse(paddingMode, out mode))
                mode = System.Security.Cryptography.PaddingMode.PKCS7;
            return mode;
        }
    }

    /// <summary>
    /// Base64 with an explicit text encoding named by v1[0] for Encoding.GetEncoding:
    /// "base64(utf-8,hello)" encodes "hello" as UTF-8 and gives "aGVsbG8=".
    /// "d_base64(encoding,text)" decodes the Base64 and reads the bytes in that encoding.
    /// </summary>
    public class Base64QtExpression : EncryptQtExpression
    {
        public Base64QtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            int len = "base64(".Length;
            if (!encrypt)
                len = "d_base64(".Length;
            OptExperession = OrgExperession.Substring(len, OrgExperession.Length - len - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            if (deciphertext == null || deciphertext.v1.Length < 1 || string.IsNullOrEmpty(deciphertext.v2))
                return "";
            else
            {
                byte[] bytes = Convert.FromBase64String(deciphertext.v2);
                // An unknown encoding name throws, and Compute then returns "".
                var encoding = System.Text.Encoding.GetEncoding(deciphertext.v1[0]);
                return encoding.GetString(bytes);
            }
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            if (ciphertext == null || ciphertext.v1.Length < 1 || string.IsNullOrEmpty(ciphertext.v2))
                return "";
            else
            {
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(ciphertext.v1[0]);
                var bytes = encoding.GetBytes(ciphertext.v2);
                return Convert.ToBase64String(bytes);
            }
        }
    }

    /// <summary>
    /// Shared argument handling for call-style expressions. Compute parses OptExperession into
    /// parameters and a value, substitutes variables, and then calls DoEncrypt or DoDecipher
    /// according to the Encrypt flag. Subclasses set OptExperession in their constructors, before
    /// Compute runs.
    /// </summary>
    public abstract class EncryptQtExpression : FuncQtExpression
    {
        private bool _encrypt;
        /// <summary>
        /// Matches "response[", one digit and "]." only, so indices 0 to 9 are recognised;
        /// "response[12].x" stays literal text.
        /// </summary>
        public const string regexResponsePartten = "(response)[[][0-9][]][.]";
        protected abstract string DoEncrypt(ComboxClass<string[], string> ciphertext);

        protected abstract string DoDecipher(ComboxClass<string[], string> deciphertext);

        public EncryptQtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(currentRequest, orgExperession, requests, varDic)
        {
            _encrypt = encrypt;
        }

        protected bool Encrypt
        {
            get { return _encrypt; }
            set { _encrypt = value; }
        }

        /// <summary>
        /// Any exception in parsing, response lookup or the transform is logged and turned into "".
        /// </summary>
        public override string Compute()
        {
            try
            {
                var qtpram = getEncryptValue();
                // Variables are substituted after response values are read, so a "@con..." key in
                // the value or in a parameter becomes the result of an inner call.
                qtpram = replaceVar(qtpram);
                if (Encrypt)
                    return DoEncrypt(qtpram);
                else
                    return DoDecipher(qtpram);

            }catch (Exception ex)
            {
                LogEx.LogError(new Exception("EncryptQtExpression.Compute.error", ex));
                return "";
            }
        }

        /// <summary>
        /// Replaces every VarDic key in the value and in each parameter, in enumeration order,
        /// changing the passed object in place.
        /// </summary>
        private ComboxClass<string[],string> replaceVar(ComboxClass<string[], string> varPram)
        {
            if (VarDic!=null && VarDic.Count>0)
            {
                foreach (var pair in VarDic) {
                    varPram.v2 = varPram.v2.Replace(pair.Key, pair.Value.ToString());
                    if (varPram.v1 != null && varPram.v1.Length>0)
                    {
                        for (int i = 0; i < varPram.v1.Length; i++)
                            varPram.v1[i] = varPram.v1[i].Replace(pair.Key, pair.Value.ToString());
                    }
                }
            }
            return varPram;
        }

        /// <summary>
        /// 获取表达式中关联的值
        /// </summary>
        /// <returns></returns>
        private ComboxClass<string[], string> getEncryptValue()
        {
            ComboxClass<string[], string> value = new ComboxClass<string[], string>();
            var expstr = OptExperession.Split("+".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            if (expstr.Length < 2)
            {
                var biaodashis2 = OptExperession.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                value.v2 = getExpressionValue(biaodashis2[biaodashis2.Length - 1]);
                value.v1 = new string[biaodashis2.Length - 1];
                Array.Copy(biaodashis2, value.v1, biaodashis2.Length -1);
            }
            else
            {
                if (OptExperession.IndexOf(",") < 0)
                {
                    foreach (var str in expstr)
                        value.v2 += getExpressionValue(str);
                }
                else
                {
                    var canshus = expstr[0].Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                    value.v1 = new string[canshus.Length - 1];
                    Array.Copy(canshus, value.v1,canshus.Length-1);
                    value.v2 += getExpressionValue(canshus[canshus.Length - 1]);
                    for (int i = 1; i < expstr.Length; i++)
                    {
                        value.v2 += getExpressionValue(expstr[i]);
                    }
                }
            }
            return value;
        }


        /// <summary>
        /// A response[n]. reference reads the rest of the text as a path in that response's JSON
        /// and passes the value through Response.transferrExp with the current request's template;
        /// any other text is returned as it is.
        /// </summary>
        private string getExpressionValue(string expression)
        {
            string subExpr = null;
            Response response = GetResponsebyExpr(expression, Requests, out subExpr);
            if (response != null)
            {
                return Response.transferrExp(response.GetJobjStrValue(subExpr), CurrentRequest.Request.RequestTemplate);
            }
            return expression;
        }
        

        /// <summary>
        /// "response[0].yfb" matches "response[0]." (12 characters) with brackets at 8 and 10. The
        /// index text is Substring(9, 1) = "0" and subExpr is Substring(12, 3) = "yfb", so the
        /// response of Requests.Requests[0] is returned. Without a match, both the result and
        /// subExpr are null.
        /// </summary>
        public static Response GetResponsebyExpr(string responseExpr, RequestCollenction Requests,out string subExpr)
        {
            subExpr = null;
            Match match = Regex.Match(responseExpr, regexResponsePartten);
            if (match.Success)
            {
                string value = match.Value;
                int leftindex = value.IndexOf("[");
                int rightindex = value.IndexOf("]");
                string strindex = value.Substring(leftindex + 1, value.Length - rightindex - 1);
                int index = 0;
                if (!int.TryParse(strindex, out index))
                {
                    LogEx.LogError(string.Format("{0} 模板格式配置错误，索引不是数字", responseExpr));
                    return null;
                }
                else
                {
                    subExpr = responseExpr.Substring(match.Index + value.Length, responseExpr.Length - match.Index - value.Length);
                    return Requests.Requests[index].MyResponse;
                }
            }
            return null;
        }

        /// <summary>
        /// A null response returns subExpr. Json results read the path through GetJobjStrValue, Xml
        /// results query response.JsonObj through JsonSearch, and other result types give null.
        /// </summary>
        private string GetRefferResponseValue(Response response,string subExpr)
        {
            if (response == null)
                return subExpr;
            switch (response.ResultType)
            {
                case ResponseType.Json:
                    return Response.transferrExp(response.GetJobjStrValue(subExpr), CurrentRequest.Request.RequestTemplate);
                case ResponseType.Xml:
                    return JsonSearch(response.JsonObj, subExpr);
            }
            return null;
        }

        /// <summary>
        /// Turns a dotted path into XPath by swapping "." for "/", so "root.item.name" becomes
        /// "root/item/name", and returns the first matching node's value; a null document gives
        /// null.
        /// </summary>
        private string XmlSearch(XmlDocument xml, string subExpr)
        {
            if (xml == null)
                return null;
            subExpr = subExpr.Replace(".", "/");
            System.Xml.XPath.XPathNavigator root = xml.CreateNavigator();
            System.Xml.XPath.XPathNavigator nav = root.SelectSingleNode(subExpr);
            return nav.Value;
        }

        /// <summary>
        /// Reads the token at the given JSON path, turns it into text and passes it through
        /// Response.transferrExp; a null object gives null.
        /// </summary>
        private string JsonSearch(JObject jsonobj, string subExpr)
        {
            if (jsonobj == null)
                return null;
            return Response.transferrExp(jsonobj.SelectToken(subExpr).ToString(),CurrentRequest.Request.RequestTemplate);
        }
    }

    public class ExpressionQtExpression : EncryptQtExpression
    {
        public ExpressionQtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            int len = "@exp(".Length;
            OptExperession = OrgExperession.Substring(len, OrgExperession.Length - len - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            return deciphertext.v2;
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            return ciphertext.v2;
        }
    }
}
