/*
 * Stores remembered logins as an encrypted string list in the AppSettings singleton. Each entry
 * joins username, a fixed separator and password, and is encrypted on its own. GetUsers decrypts
 * and splits the entries back; SaveUsers replaces the whole list. Every read of Users decrypts the
 * list afresh, so GetSavedUsersInfoString decrypts it twice when users exist.
 */
using System.Collections.Generic;
using System.Linq;
using General.Encryption;
using General.Globals;
using IEncryptionHelper = General.Encryption.IEncryptionHelper;
using UnityEngine;

namespace General
{
    public static class UserManager
    {
        private static readonly IEncryptionHelper.IEncryptionHelper EncryptionHelper =
            EncryptionHelperFactory.CreateEncryptionHelper();

        private const string Separator = "[:::|||:::]";

        public static IEnumerable<SavedUser> Users
        {
            get => GetUsers();
            set => SaveUsers(value);
        }

        public static string GetSavedUsersInfoString()
        {
            if (!Users.Any())
            {
                return "NONE";
            }

            return string.Join(" | ", Users.Select(user => user.Username));
        }

        // Loading and parsing serialized list from settings asset
        private static List<SavedUser> GetUsers()
        {
            // Without an AppSettings instance there is nothing to read, so an empty list is
            // returned.
            if (!Singleton<AppSettings>.Instance)
            {
                return new List<SavedUser>();
            }

            var decrypted = new List<string>();

            try
            {
                var encrypted = Singleton<AppSettings>.Instance.SavedUsersEncrypted;
                if (encrypted != null)
                {
                    try
                    {
                        // If any one entry fails to decrypt, the assignment never happens, so the
                        // list stays empty and no users are returned.
                        decrypted = encrypted
                                    .Select(EncryptionHelper.Decrypt)
                                    .ToList();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Failed to decrypt saved users: " + e);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Unable to load saved users: " + e);
            }

            var savedUserList = new List<SavedUser>();
            foreach (var decryptedSaveString in decrypted)
            {
                string username;
                var password = "";

                // The last separator splits the entry: user1[:::|||:::]pw gives user user1 and
                // password pw. A separator at index 0, or none at all, leaves the whole string as
                // the username with an empty password.
                var idx = decryptedSaveString.LastIndexOf(Separator, System.StringComparison.Ordinal);
                if (idx > 0)
                {
                    username = decryptedSaveString.Substring(0, idx);
                    password = decryptedSaveString.Substring(idx + Separator.Length);
                }
                else
                {
                    username = decryptedSaveString;
                }

                // An entry saved with an empty username and password decrypts to exactly the
                // separator and is dropped here.
                if (username != Separator)
                {
                    savedUserList.Add(new SavedUser
                                      {
                                          Username = username,
                                          Password = password
                                      });
                }
            }

            return savedUserList;
        }

        // Serializing list of users and saving it in settings asset
        private static void SaveUsers(IEnumerable<SavedUser> userList)
        {
            try
            {
                var decrypted = userList.Select(u => EncryptionHelper.Encrypt(u.Username + Separator + u.Password));
                // ToList runs the encryption inside the try, so a failure is logged and the stored
                // list is left unchanged.
                Singleton<AppSettings>.Instance.SavedUsersEncrypted = decrypted.ToList();
            }
            catch (System.Exception e)
            {
                Debug.LogError("Unable to save users: " + e);
            }
        }
    }
}
