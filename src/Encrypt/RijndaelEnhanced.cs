/*
 * Encrypts strings with AES-CBC under a SHA-256 hash of the passphrase and a fixed IV. A length
 * byte and random salt come before the text, so equal plaintexts give different ciphertexts, and
 * Decrypt reverses this layout. The same passphrase and IV must be used on both sides.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.FrameWorkCore.Encrypt
{
    /// <summary>
    /// 加盐的对称加密：AES-CBC（128位分组），密钥由口令导出，明文前加 4-8 个随机盐字节，输出 Base64
    /// </summary>
    public class RijndaelEnhanced
    {
        private const int MinSaltLength = 4;
        private const int MaxSaltLength = 8;

        private readonly byte[] key;
        private readonly byte[] iv;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="passPhrase">口令，导出256位密钥</param>
        /// <param name="initVector">初始向量，16个ASCII字符</param>
        public RijndaelEnhanced(string passPhrase, string initVector)
        {
            key = SHA256.HashData(Encoding.UTF8.GetBytes(passPhrase));
            // AES needs exactly 16 IV bytes; any other length makes EncryptCbc and DecryptCbc
            // throw.
            iv = Encoding.ASCII.GetBytes(initVector);
        }

        /// <summary>
        /// 加密
        /// </summary>
        public string Encrypt(string plainText)
        {
            byte[] textBytes = Encoding.UTF8.GetBytes(plainText);
            //首字节为盐长度，其后为盐，再后为明文
            int saltLength = RandomNumberGenerator.GetInt32(MinSaltLength, MaxSaltLength + 1);
            // Example: 5-byte text with salt 6 gives 1 + 6 + 5 = 12 bytes, which PKCS7 pads to 16
            // before encryption.
            byte[] data = new byte[1 + saltLength + textBytes.Length];
            data[0] = (byte)saltLength;
            RandomNumberGenerator.Fill(new Span<byte>(data, 1, saltLength));
            Buffer.BlockCopy(textBytes, 0, data, 1 + saltLength, textBytes.Length);

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return Convert.ToBase64String(aes.EncryptCbc(data, iv, PaddingMode.PKCS7));
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        public string Decrypt(string cipherText)
        {
            byte[] data;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                data = aes.DecryptCbc(Convert.FromBase64String(cipherText), iv, PaddingMode.PKCS7);
            }
            // The first decrypted byte tells how many salt bytes to skip before the UTF-8 text.
            int saltLength = data[0];
            return Encoding.UTF8.GetString(data, 1 + saltLength, data.Length - 1 - saltLength);
        }
    }
}
