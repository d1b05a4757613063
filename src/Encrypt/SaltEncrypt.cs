/*
 * Encrypts and decrypts strings through RijndaelEnhanced. Both methods build it from the same
 * fixed key and initial vector, so text produced by SaltEncryptString is meant to be read back by
 * SaltDecryptString.
 */
namespace Allevik.FrameWorkCore.Encrypt
{
    /// <summary>
    /// 加盐加密技术
    /// </summary>
    public class SaltEncrypt
    {
        /// <summary>
        /// 加盐加密技术
        /// </summary>
        public static string SaltEncryptString(string str)
        {
            string initKey = "<salt-encrypt-key>";
            string initVector = "1a2B3C4D5e6F7G8H";

            var encryptStr = new RijndaelEnhanced(initKey, initVector);
            return encryptStr.Encrypt(str);
        }
        /// <summary>
        /// 加盐解密技术
        /// </summary>
        public static string SaltDecryptString(string str)
        {
            string initKey = "<salt-encrypt-key>";
            string initVector = "1a2B3C4D5e6F7G8H";

            var encryptStr = new RijndaelEnhanced(initKey, initVector);
            return encryptStr.Decrypt(str);
        }
    }
}
