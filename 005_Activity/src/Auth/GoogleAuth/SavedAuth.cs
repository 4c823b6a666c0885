/*
 * Saves a client's tokens and user info in PlayerPrefs as AES-encrypted JSON. The data is keyed by
 * the device identifier and stored under an MD5 hash of "SavedAuth:" plus the client id, so each
 * client id has one entry. GetInstance returns null when there is no entry or when it cannot be
 * read.
 */
using Auth.OAuth;
using Auth.OAuth.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace Auth.GoogleAuth
{
    public class SavedAuth
    {
        // ReSharper disable InconsistentNaming
        public string ClientId;

        public TokenResponse TokenResponse;
        public UserInfo UserInfo;
        // ReSharper restore InconsistentNaming

        [Preserve]
        private SavedAuth()
        {
        }

        public SavedAuth(string clientId, TokenResponse tokenResponse)
        {
            ClientId      = clientId;
            TokenResponse = tokenResponse;
        }

        public static SavedAuth GetInstance(string clientId)
        {
            string key = GetKey(clientId);
            if (!PlayerPrefs.HasKey(key)) return null;

            try
            {
                // Any exception while decrypting or deserializing yields null, the same as a
                // missing entry.
                return JsonConvert.DeserializeObject<SavedAuth>(AES.Decrypt(PlayerPrefs.GetString(key), SystemInfo.deviceUniqueIdentifier));
            }
            catch
            {
                return null;
            }
        }

        public void Save()
        {
            string key   = GetKey(ClientId);
            // The whole object is serialized, including TokenResponse.Expiration, so a loaded
            // token keeps its original expiry.
            string value = AES.Encrypt(JsonConvert.SerializeObject(this), SystemInfo.deviceUniqueIdentifier);
            PlayerPrefs.SetString(key, value);
            // Flushes to disk right away instead of waiting for Unity to save on quit.
            PlayerPrefs.Save();
        }

        public void Delete()
        {
            PlayerPrefs.DeleteKey(GetKey(ClientId));
            PlayerPrefs.Save();
        }

        private static string GetKey(string clientId) => Md5.ComputeHash("SavedAuth:" + clientId);
    }
}
