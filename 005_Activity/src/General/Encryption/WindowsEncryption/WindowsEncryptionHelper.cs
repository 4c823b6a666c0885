using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace General.Encryption.WindowsEncryption
{
    /// <summary>
    /// Encrypts with the Windows data protection of the current user, so only that user on that
    /// machine can read the text back. Failures are logged and give an empty string.
    /// </summary>
    public class WindowsEncryptionHelper : IEncryptionHelper.IEncryptionHelper
    {
        public string Encrypt(string decryptedString)
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(decryptedString);
                return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to encrypt string: {e}");
                return string.Empty;
            }
        }

        public string Decrypt(string encryptedString)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encryptedString), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to decrypt string: {e}");
                return string.Empty;
            }
        }
    }
}
