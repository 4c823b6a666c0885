/*
 * Encrypt and Decrypt share Create, which sets the key to the SHA-256 hash of the passphrase, so
 * both must be given the same passphrase. Encrypt's output carries its own IV, so Decrypt needs
 * nothing else.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Auth.OAuth.Utils
{
    /// <summary>
    /// Encrypts saved sign-in data with a key derived from a passphrase (the device id): AES-CBC,
    /// a random IV in front of the cipher text, all as base64.
    /// </summary>
    public static class AES
    {
        public static string Encrypt(string plainText, string passphrase)
        {
            using (Aes aes = Create(passphrase))
            {
                // A fresh IV on each call, so the same text encrypts differently each time.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string Decrypt(string encrypted, string passphrase)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Create(passphrase))
            {
                // The IV is one block, BlockSize / 8 bytes (16 for AES), read from the front of
                // the data; the cipher text follows it.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes Create(string passphrase)
        {
            Aes aes = Aes.Create();
            using (var sha256 = SHA256.Create())
            {
                // A 32-byte hash gives a 256-bit key whatever the passphrase length.
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
            }
            return aes;
        }
    }
}
