// Stand-in for Windows' per-user data protection (DPAPI, System.Security.Cryptography.ProtectedData), which
// this machine's operating system lacks. Data is sealed with AES-GCM under a random key of the user (or of
// the machine, for LocalMachine) kept in a file only its owner reads, under the stand-in root
// ($UNITY_STANDIN_ROOT, else <temp>/unity-standin). A changed blob, other entropy or another user's key
// fails to unprotect with a CryptographicException, as on Windows.
using System.IO;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser = 0,
        LocalMachine = 1,
    }

    public static class ProtectedData
    {
        private const int NonceSize = 12, TagSize = 16;

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            ArgumentNullException.ThrowIfNull(userData);
            var blob = new byte[NonceSize + TagSize + userData.Length];
            var nonce = blob.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(Key(scope), TagSize);
            aes.Encrypt(nonce, userData, blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize), optionalEntropy);
            return blob;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            ArgumentNullException.ThrowIfNull(encryptedData);
            if (encryptedData.Length < NonceSize + TagSize) throw new CryptographicException("The data is invalid.");
            var data = new byte[encryptedData.Length - NonceSize - TagSize];
            using var aes = new AesGcm(Key(scope), TagSize);
            aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
                encryptedData.AsSpan(NonceSize, TagSize), data, optionalEntropy);
            return data;
        }

        private static readonly object KeyLock = new object();

        // The key file is made once with a fresh random key, readable by its owner alone.
        private static byte[] Key(DataProtectionScope scope)
        {
            var root = Environment.GetEnvironmentVariable("UNITY_STANDIN_ROOT") is string r && r.Length > 0
                ? r : Path.Combine(Path.GetTempPath(), "unity-standin");
            var name = scope == DataProtectionScope.LocalMachine ? "machine" : "user-" + Environment.UserName;
            var path = Path.Combine(root, "dataprotection", name + ".key");
            lock (KeyLock)
            {
                if (File.Exists(path)) return File.ReadAllBytes(path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var key = RandomNumberGenerator.GetBytes(32);
                var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
                if (!OperatingSystem.IsWindows()) options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                using (var file = new FileStream(path, options)) file.Write(key);
                return key;
            }
        }
    }
}
