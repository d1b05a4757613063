/*
 * Hashes strings with MD5 over their UTF-8 bytes and returns the 16-byte digest as 32 lowercase
 * hex characters. The second method appends a fixed salt before hashing.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.FrameWorkCore.Encrypt
{
    /// <summary>
    /// MD5的简单实现方法
    /// </summary>
    public class Md5Encrypt
    {
        /// <summary>
        /// Md5加密
        /// </summary>
        public static string Md5EncryptString(string str)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                var result = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                var strResult = BitConverter.ToString(result);
                // BitConverter writes uppercase pairs joined by dashes, such as "AB-CD". Removing
                // the dashes and lowercasing gives the same form as the x2 loop below.
                return strResult.Replace("-", "").ToLower();
            }
        }
        /// <summary>
        /// Md5加密,作废,没有用随机字符串保证安全性
        /// </summary>
        public static string Md5EncryptStringBySalt(string str)
        {
            // The same constant is appended to every input, so equal inputs still hash to equal
            // values.
            string salt = "<md5-salt>";
            str = str + salt;

            //计算Md5加密
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] hash = md5.ComputeHash(inputBytes);

            // convert the hash bytes to a hex string
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // x2 writes each byte as two lowercase hex digits and keeps leading zeros.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
