using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VoiceChanger.Help
{
    public static class EncryptionExtension
    {
        /// <summary>
        /// AES with the SHA-256 of key as its key; Base64 of a random IV followed by the cipher
        /// text.
        /// </summary>
        public static string AESEncryptedString(this string text, string key)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }
    }
}
