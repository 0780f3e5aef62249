/*
 * Converts strings to and from Base64 text with DES, using a fixed key held in the class.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace WordAddInBase.Util
{
    class EncryptUtil
    {
        /**
     * 定义 DES 加密算法使用的密钥
     */
        private static string encryptKey = "XXXX";

        /** 加密 */
        public static string Encrypt(string str)
        {

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // The UTF-16 bytes of encryptKey serve as both key and IV below, and DES needs them to
            // be 8 bytes. Mode and padding are the provider defaults (CBC, PKCS7), which Decrypt
            // relies on as well.
            byte[] key = Encoding.Unicode.GetBytes(encryptKey);
            byte[] data = Encoding.Unicode.GetBytes(str);
            MemoryStream MStream = new MemoryStream();
            CryptoStream CStream = new CryptoStream(MStream, des.CreateEncryptor(key, key), CryptoStreamMode.Write);
            CStream.Write(data, 0, data.Length);
            CStream.FlushFinalBlock();
            return Convert.ToBase64String(MStream.ToArray());
        }

        /** 解密 */
        public static string Decrypt(string str)
        {

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.Unicode.GetBytes(encryptKey);
            // Input must be Base64 produced by Encrypt; anything else fails in FromBase64String or
            // at FlushFinalBlock.
            byte[] data = Convert.FromBase64String(str);
            MemoryStream MStream = new MemoryStream();
            CryptoStream CStream = new CryptoStream(MStream, des.CreateDecryptor(key, key), CryptoStreamMode.Write);
            CStream.Write(data, 0, data.Length);
            CStream.FlushFinalBlock();
            return Encoding.Unicode.GetString(MStream.ToArray());

        }
    }
}
