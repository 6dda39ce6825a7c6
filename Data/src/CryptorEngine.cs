/*
 * Encrypts and decrypts text with AES and carries the cipher bytes as base64 so they fit a text
 * column. Each call rebuilds the key and IV from the configured setting, so values decrypt only
 * while that setting is unchanged. Null or empty input maps to an empty string in both directions.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Data
{
    /// <summary>
    /// Symmetric encryption (AES, base64 text) of the personal fields kept in the database.
    /// The key comes from the "CryptorKey" setting.
    /// </summary>
    public static class CryptorEngine
    {
        /// <summary>
        /// Used when the CryptorKey setting is missing or empty; values encrypted under one key
        /// cannot be decrypted under another.
        /// </summary>
        private const string DefaultKey = "time.track.CryptorKey";

        private static Aes CreateAes()
        {
            string key = ConfigurationManager.AppSettings["CryptorKey"];
            if (string.IsNullOrEmpty(key))
                key = DefaultKey;

            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                // SHA-256 of the UTF-8 key text gives exactly 32 bytes, so AES always gets a
                // 256-bit key whatever the text's length.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.Key = hash;
                byte[] iv = new byte[16];
                // The IV is the first 16 bytes of a second hash over the key hash, so it is fixed
                // for a given key and Decrypt rebuilds it without storing it.
                Array.Copy(sha.ComputeHash(hash), iv, iv.Length);
                aes.IV = iv;
            }
            return aes;
        }

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // FromBase64String throws FormatException for text that is not base64, and
                // TransformFinalBlock throws CryptographicException when padding fails to check,
                // as with a different key.
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
