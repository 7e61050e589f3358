/*
 * Checks a request signature by joining the caller's fields in a fixed order with no separator,
 * hashing the UTF-8 bytes with MD5 and comparing uppercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// 签名验证
    /// </summary>
    public static class SignExtension
    {
        /// <summary>
        /// 验证签名：signature 须等于 timeStamp + nonce + staffId + token + data 的 UTF-8 MD5（32位大写十六进制）
        /// </summary>
        public static bool Validate(string timeStamp, string nonce, int staffId, string token, string data, string signature)
        {
            // With no separators the field boundaries are lost: timeStamp "1" with nonce "23" and
            // timeStamp "12" with nonce "3" sign the same string.
            string signStr = timeStamp + nonce + staffId + token + data;
            string sign = GetMd5(signStr);
            // Ordinal, case-sensitive comparison, so a signature sent in lowercase hex fails.
            return sign == signature;
        }

        /// <summary>
        /// MD5（32位大写）
        /// </summary>
        private static string GetMd5(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                {
                    // X2 writes two uppercase hex digits per byte, so 16 hash bytes become 32
                    // characters.
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
