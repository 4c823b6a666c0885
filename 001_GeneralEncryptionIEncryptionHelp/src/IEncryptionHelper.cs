/*
 * Declares a contract of two string-to-string methods, Encrypt and Decrypt, that implementers
 * supply.
 */
namespace General.Encryption.IEncryptionHelper
{
    public interface IEncryptionHelper
    {
        string Encrypt(string decryptedString);

        string Decrypt(string encryptedString);
    }
}
