/*
 * Encrypts and decrypts text with AES-256 in CBC mode with PKCS7 padding, using a key and IV fixed
 * in constants and one provider built in the constructor. Encrypt turns UTF-8 text into Base64
 * ciphertext, and Decrypt reverses that chain from Base64 to bytes to UTF-8. Both catch every
 * exception, log it and return an empty string, so callers never see a throw.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace General.Encryption
{
    public class AesEncryptionHelper : IEncryptionHelper.IEncryptionHelper
    {
            private const string Key = "REPLACE_WITH_32_CHARACTER_KEY___";
            private const string Iv = "REPLACE_IV_16CHR";

            private readonly AesCryptoServiceProvider aesCryptoProvider;

            public AesEncryptionHelper()
            {
                // Key and IV are the ASCII bytes of the constants, so their byte counts must match
                // the 256-bit key and 128-bit block sizes or construction throws.
                aesCryptoProvider = new AesCryptoServiceProvider
                {
                    BlockSize = 128,
                    KeySize = 256,
                    Key = Encoding.ASCII.GetBytes(Key),
                    IV = Encoding.ASCII.GetBytes(Iv),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
            }

            public string Encrypt(string decryptedString)
            {
                try
                {
                    var toEncryptArray = Encoding.UTF8.GetBytes(decryptedString);
                    var encryptor = aesCryptoProvider.CreateEncryptor(aesCryptoProvider.Key, aesCryptoProvider.IV);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length));
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to encrypt string: {e}");
                    // Encrypting even an empty string yields a padded block, so an empty result
                    // from Encrypt only means failure. An empty result from Decrypt can mean
                    // either failure or empty plaintext.
                    return string.Empty;
                }
                
            }

            public string Decrypt(string encryptedString)
            {
                try
                {
                    var toDecryptArray = Convert.FromBase64String(encryptedString);
                    var decryptor = aesCryptoProvider.CreateDecryptor();
                    byte[] clearText = decryptor.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                    return Encoding.UTF8.GetString(clearText);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to decrypt string: {e}");
                    return string.Empty;
                }
            }
    }
}
