/*
 * Stores remembered logins in the settings as username:::password strings, each encrypted with
 * Windows DPAPI for the current user and then Base64-encoded. Reads go through
 * GetSavedUsersSetting, which first migrates any old V1 list (ASCII text) into the V2 list (UTF-8
 * text) and then decrypts V2; Users splits each decrypted string into a SavedUser. SaveUsers
 * writes the same format back, and ClearAll saves an empty list. Entries that fail to decrypt
 * trigger a recovery pass that rewrites the stored list, so merely reading users can change the
 * settings.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class UserManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserManager));

        /// <summary>
        /// Builds a new list on each access, so every read decrypts the settings again.
        /// </summary>
        public static IEnumerable<SavedUser> Users
        {
            get
            {
                var userList = GetSavedUsersSetting();

                var userListResult = new List<SavedUser>();

                foreach (var savedUser in userList)
                {
                    string user;
                    string pass = "";

                    //user:::pass
                    var splitAt = savedUser.LastIndexOf(":::", StringComparison.Ordinal);
                    // The split uses the last :::, so a username may contain ::: but a password
                    // may not. With no separator, or one at the very start, the whole string
                    // becomes the username with an empty password; for example, "name:::pw" gives
                    // "name" and "pw".
                    if (splitAt > 0)
                    {
                        user = savedUser.Substring(0, splitAt);
                        pass = savedUser.Substring(splitAt + ":::".Length);
                    }
                    else
                    {
                        user = savedUser;
                    }

                    // An entry saved with an empty username and password is stored as ":::". Its
                    // separator sits at index 0, so it arrives here as the username ":::" and is
                    // skipped.
                    if (user == ":::")
                        continue;

                    userListResult.Add(new SavedUser { Username = user, Password = pass });
                }
                return userListResult;
            }
        }

        /// <summary>
        /// Each username is followed by " | ", so users a and b give "a | b | ", and no users give
        /// an empty string.
        /// </summary>
        public static string GetSavedUsersInfoString()
        {
            return Users.Aggregate(string.Empty, (current, user) => current + (user.Username + " | "));
        }

        public static void ClearAll()
        {
            //Save an empty list
            SaveUsers(new List<SavedUser>());
            //Don't save the "never remember" checkbox state
            AppSettings.NeverRemember = "";
        }

        /// <summary>
        /// Returns decrypted username:::password strings, or an empty list when nothing is stored
        /// or loading fails.
        /// </summary>
        private static IEnumerable<string> GetSavedUsersSetting()
        {
            try
            {
                var users = AppSettings.SavedUsers;
                if (users != null)
                {
                    //userListV1 is old
                    //userListV2 is new
                    //If we still have v1, decrypt all strings, encrypt with new format as list V2, and delete V1
                    var strings = new List<string>();
                    try
                    {
                        // ToList forces every entry to decrypt here, so one bad entry throws and
                        // sends the whole list to recovery.
                        strings = users.Select(DecryptV1).ToList();
                    }
                    catch(Exception)
                    {
                        // Recovery keeps each entry that decrypts and encrypts each one that does
                        // not as if it were plain text. It then reads the list back and decrypts
                        // again.
                        AppSettings.SavedUsers = users.Select(u => { try { DecryptV1(u); return u; } catch (Exception) { return EncryptV1(u); } }).ToArray();
                        try
                        {
                            users = AppSettings.SavedUsers;
                            strings = users.Select(DecryptV1).ToList();
                            Log.Error("Failed to decrypt string, successfully recovered userlistV1");
                        }
                        catch(Exception ex)
                        {
                            // If the retry fails, strings stays empty, so the empty V2 list
                            // written below replaces the V1 users.
                            Log.Error("Failed to decrypt and recover V1 users", ex);
                        }
                    }
                    // Clearing the V1 setting makes this migration run only once; later reads go
                    // straight to V2.
                    AppSettings.SavedUsersV2 = strings.Select(EncryptV2).ToArray();
                    AppSettings.SavedUsers = null;
                }

                var usersV2 = AppSettings.SavedUsersV2;
                if (usersV2 == null)
                    return new List<string>();

                try
                {
                    return usersV2.Select(DecryptV2).ToList();
                }
                catch (Exception)
                {
                    // Applies the same recovery to the V2 list and saves it back before retrying.
                    AppSettings.SavedUsersV2 = usersV2.Select(u => { try { DecryptV2(u); return u; } catch (Exception) { return EncryptV2(u); } }).ToArray();
                    try
                    {
                        usersV2 = AppSettings.SavedUsersV2;
                        var result = usersV2.Select(DecryptV2).ToList();
                        Log.Error("Failed to decrypt string, successfully recovered userlistV2");
                        return result;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to decrypt and recover V2 users", ex);
                        return new List<string>();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to load users", ex);
                return new List<string>();
            }
        }

        public static void SaveUsers(IEnumerable<SavedUser> userList)
        {
            try
            {
                // Writes the format Users parses; an entry whose encryption fails is stored as an
                // empty string.
                AppSettings.SavedUsersV2 = userList.Select(u => EncryptV2(u.Username + ":::" + u.Password)).ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("Unable to save users", ex);
            }
        }

        //Old functions use ASCII encoding
        private static string EncryptV1(string decrypedString)
        {
            try
            {
                // The entry assembly's full name, which includes its version, serves as extra
                // entropy. Data saved under a different name or version, or by another Windows
                // user, will not decrypt.
                var salt = Encoding.ASCII.GetBytes(Assembly.GetEntryAssembly().FullName);
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.ASCII.GetBytes(decrypedString),
                    salt, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to encrypt string", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the encrypt methods, decryption throws on bad input, and GetSavedUsersSetting
        /// relies on that to find entries needing recovery.
        /// </summary>
        private static string DecryptV1(string encrypedString)
        {
            var salt = Encoding.ASCII.GetBytes(Assembly.GetEntryAssembly().FullName);
            return Encoding.ASCII.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encrypedString), salt,
                DataProtectionScope.CurrentUser));
        }

        //New functions use UTF8 encoding
        private static string EncryptV2(string decrypedString)
        {
            try
            {
                // Matches V1 except that UTF-8 encodes both the entropy and the text, so non-ASCII
                // characters survive the round trip.
                var salt = Encoding.UTF8.GetBytes(Assembly.GetEntryAssembly().FullName);
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(decrypedString), salt,
                    DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to encrypt string", ex);
                return string.Empty;
            }
        }

        private static string DecryptV2(string encrypedString)
        {
            var salt = Encoding.UTF8.GetBytes(Assembly.GetEntryAssembly().FullName);
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encrypedString), salt,
                DataProtectionScope.CurrentUser));
        }
    }
}
