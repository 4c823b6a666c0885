/*
 * A serializable holder for user profile claims. Field names match the JSON keys directly, so no
 * mapping attributes are needed.
 */
using System;
using Auth.OAuth;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Auth.GoogleAuth
{
    [Serializable]
    public class UserInfo
    {
        public string sub;
        public string name;
        public string given_name;
        public string family_name;
        public string picture;
        public string email;
        public bool   email_verified;
        public string locale;
    }
}
