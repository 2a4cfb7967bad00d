/*
 * Encrypts and decrypts UTF-8 text as Base64 with one fixed key and IV, so only holders of the
 * same bytes can read the output; ServerData decrypts server QR text this way.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper
{
    /// <summary>
    /// AES(CBC, PKCS7) 加解密，密文为 Base64 文本；客户端与服务端共用同一密钥
    /// </summary>
    public static class AESHelper
    {
        /// <summary>
        /// 32 bytes, so Aes runs as AES-256; the 16-byte IV matches the block size that CBC
        /// requires.
        /// </summary>
        private static readonly byte[] _key = Encoding.UTF8.GetBytes("AutoPrintVeltevikWorkServiceKey!");
        private static readonly byte[] _iv = Encoding.UTF8.GetBytes("AutoPrintVeltev!");

        public static string Encrypt(this string sText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                // PKCS7 padding makes any length valid: 5 bytes become one 16-byte block, 16 bytes
                // become two.
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(sText), _iv));
            }
        }

        public static string Decrypt(this string sCipherText)
        {
            // Empty text skips decryption; null throws on Length, and non-Base64 or badly padded
            // input throws.
            if (sCipherText.Length == 0)
            {
                return string.Empty;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(sCipherText), _iv));
            }
        }
    }
}
