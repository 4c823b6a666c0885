/*
 * Hands callers the Windows-specific encryption helper, not the AES helper.
 */
using General.Encryption.WindowsEncryption;

namespace General.Encryption
{
    public class EncryptionHelperFactory
    {
        public static IEncryptionHelper.IEncryptionHelper CreateEncryptionHelper()
        {
            return new WindowsEncryptionHelper();
        }
    }
}
