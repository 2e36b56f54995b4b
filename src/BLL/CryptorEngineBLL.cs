using System;
using System.Security.Cryptography;
using System.Text;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Symmetric TripleDES encryption to Base64 text and back. The same text and key always give
    /// the same result, so encrypted values can be stored in config and compared.
    /// </summary>
    public class CryptorEngineBLL
    {
        private const string defaultKey = "<ENCRYPTION_KEY>";

        public static string Encrypt(string toEncrypt)
        {
            return Encrypt(toEncrypt, defaultKey);
        }

        public static string Encrypt(string toEncrypt, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
            using (TripleDESCryptoServiceProvider tdes = CreateProvider(key))
            {
                return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipherString)
        {
            return Decrypt(cipherString, defaultKey);
        }

        /// <summary>
        /// Null or empty text gives an empty string. Text that is not Base64, or not encrypted
        /// with this key, throws.
        /// </summary>
        public static string Decrypt(string cipherString, string key)
        {
            if (string.IsNullOrEmpty(cipherString))
                return string.Empty;
            byte[] data = Convert.FromBase64String(cipherString);
            using (TripleDESCryptoServiceProvider tdes = CreateProvider(key))
            {
                return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static TripleDESCryptoServiceProvider CreateProvider(string key)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return new TripleDESCryptoServiceProvider
                {
                    Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key)),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
            }
        }
    }
}
