/*
 * Provides DES helpers over fixed 8-byte ASCII keys. DESEnCode turns UTF-8 text into Base64
 * ciphertext, and DESDeCode reverses it with the same key and IV, so a value written by one can be
 * read back by the other. Encrypt uses a separate key as both key and IV and returns uppercase hex
 * instead of Base64. Encrypt catches failures and returns an empty string, while the other two let
 * exceptions propagate.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Reg
{
    public class CryptoTools
    {
        /// <summary>
        /// DES needs exactly eight bytes for both key and IV, so this value and DES_Iv must stay
        /// eight ASCII characters; any other length makes the Key or IV setter throw.
        /// </summary>
        private static string DES_Key = "KEYPLACE";

        private static string DES_Iv = "IVPLACE0";


        /// <summary>
        /// DES 加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <returns></returns>
        public static string DESEnCode(string pToEncrypt)
        {

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            byte[] inputByteArray = Encoding.GetEncoding("UTF-8").GetBytes(pToEncrypt);
            des.Key = Encoding.ASCII.GetBytes(DES_Key);
            des.IV = Encoding.ASCII.GetBytes(DES_Iv);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock pads the last partial block, so ciphertext is always whole 8-byte
            // blocks: a 5-byte input gives 8 bytes (12 Base64 characters), and an 8-byte input
            // gives 16.
            cs.FlushFinalBlock();

            return Convert.ToBase64String(ms.ToArray());
        }


        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="encryptedString"></param>
        /// <returns></returns>
        public static string DESDeCode(string encryptedString)
        {
            byte[] key = System.Text.Encoding.Default.GetBytes(DES_Key);
            byte[] iv = System.Text.Encoding.Default.GetBytes(DES_Iv);

            var des = new DESCryptoServiceProvider();

            using (var ms = new MemoryStream())
            {
                // Non-Base64 input throws FormatException here, and a wrong key or corrupted data
                // throws when FlushFinalBlock strips the padding; both reach the caller.
                byte[] inData = Convert.FromBase64String(encryptedString);
                try
                {
                    using (var cs = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        cs.FlushFinalBlock();
                    }
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
                catch
                {
                    throw;
                }
            }
        }

        public static string privateKey = "PRIVKEY0";

        public static string Encrypt(string data)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                byte[] inputByteArray = Encoding.GetEncoding("UTF-8").GetBytes(data);
                    des.Key = Encoding.ASCII.GetBytes(privateKey);
                    des.IV = Encoding.ASCII.GetBytes(privateKey);
                    MemoryStream ms = new MemoryStream();
                    CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(),
                    CryptoStreamMode.Write);
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();
                    StringBuilder ret = new StringBuilder();
                    foreach (byte b in ms.ToArray())
                    {
                        // Each byte becomes two uppercase hex digits, so 16 ciphertext bytes give
                        // a 32-character result.
                        ret.AppendFormat("{0:X2}", b);
                    }
                    return ret.ToString();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return "";
        }
    }
}
