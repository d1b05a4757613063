/*
 * Computes an MD5 digest of the expression text as lower-case hexadecimal: either the full 32
 * characters or the middle 16. The length and the encoding name come from the argument list.
 * MD5encrypt is public and is also called by MD5Base64QtExpression.
 */
using System.Collections.Generic;
using System.Text;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.Log;
using System.Security.Cryptography;
namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class MD5QtExpression : EncryptQtExpression
    {
        public MD5QtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession, requests, varDic)
        {
            // The prefix length picks the inner text: "md5(abc)" gives Substring(4, 3) = "abc",
            // while the other mode strips the longer "d_md5(" prefix.
            int cstr = "md5(".Length;
            if (!encrypt) cstr = "d_md5(".Length;
            OptExperession = this.OrgExperession.Substring(cstr, OrgExperession.Length - cstr - ")".Length);
        }
       

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            // At least two arguments are required: v1[0] is the output length and v1[1] the
            // encoding name. Every failure below logs and returns null.
            if (ciphertext != null && ciphertext.v1 != null && ciphertext.v1.Length > 1)
            {
                int autype = 16;
                // A length of 16 returns characters 8 to 23 of the 32-digit hex string, and any
                // other integer returns the whole string. A non-numeric length is an error.
                if (string.IsNullOrEmpty(ciphertext.v1[0]) || !int.TryParse(ciphertext.v1[0], out autype))
                {
                    LogEx.LogError(string.Format("MD5Token.args.Error(ciphertext.v1[0]),OrgExperession={0},OptExperession={1}", OrgExperession, OptExperession));
                    return null;
                }
                else
                {
                    if (string.IsNullOrEmpty(ciphertext.v2))
                    {
                        LogEx.LogError(string.Format("MD5Token.args.Error.string.IsNullOrEmpty(ciphertext.v2),OrgExperession={0},OptExperession={1}", OrgExperession, OptExperession));
                        return null;
                    }
                    else
                    {
                        // An empty encoding name becomes "default" before it is passed to
                        // Encoding.GetEncoding.
                        if (string.IsNullOrEmpty(ciphertext.v1[1])) ciphertext.v1[1] = "default";
                        Encoding entype = Encoding.GetEncoding(ciphertext.v1[1]);
                        string entoken = MD5Encrypt(ciphertext.v2, entype);
                        if (autype == 16)
                            return entoken.Substring(8, 16);
                        else
                            return entoken;
                    }
                }

            }
            else
            {
                LogEx.LogError(string.Format("MD5Token.args.Error(ciphertext == null || ciphertext.v1.Length<2),OrgExperession={0},OptExperession={1}", OrgExperession, OptExperession));
                return null;
            }

        }
        /// <summary>
        /// MD5Token加密
        /// </summary>
        /// <param name="ciphertext">待加密的token</param>
        /// <param name="encode">加密编码</param>
        private static string MD5Encrypt(string ciphertext, Encoding encode)
        {
            byte[] MD5encryptString = MD5encrypt(ciphertext, encode);
            StringBuilder pwd = new StringBuilder();
            // Each byte becomes two lower-case hex digits, so the 16-byte digest gives 32
            // characters.
            for (int i = 0; i < MD5encryptString.Length; i++)
            {
                pwd.Append(MD5encryptString[i].ToString("x2"));
            }
            return pwd.ToString();            
        }
        /// <summary>
        /// md5加密
        /// </summary>
        public static byte[] MD5encrypt(string ciphertext, Encoding encode)
        {
            // Empty input yields null rather than the digest of zero bytes; DoEncrypt rejects
            // empty text before calling.
            if (string.IsNullOrEmpty(ciphertext))
            {
                return null;
            }
            else
            {
                MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
                return md5Hasher.ComputeHash(encode.GetBytes(ciphertext));                
            }            
        }
    }
}
