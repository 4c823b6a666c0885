/*
 * Holds an OAuth token response mapped from snake_case JSON. Parse turns the relative expires_in
 * into an absolute UTC Expiration.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace Auth.GoogleAuth
{
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken;

        [JsonProperty("expires_in")]
        public int ExpiresIn;

        [JsonProperty("id_token")]
        public string IdToken;

        [JsonProperty("refresh_token")]
        public string RefreshToken;

        [JsonProperty("scope")]
        public string Scope;

        [JsonProperty("token_type")]
        public string TokenType;

        /// <summary>
        /// This field has no JSON name attribute, so it is serialized under its own name and
        /// survives SavedAuth round trips without being recomputed.
        /// </summary>
        public DateTime Expiration;

        public bool Expired => Expiration < DateTime.UtcNow;

        [Preserve]
        private TokenResponse() { }

        public static TokenResponse Parse(string json)
        {
            TokenResponse result = JsonConvert.DeserializeObject<TokenResponse>(json);
            // For example, expires_in 3600 expires 3590 seconds from now, so Expired turns true 10
            // seconds early.
            result.Expiration = DateTime.UtcNow.AddSeconds(result.ExpiresIn - 10);
            return result;
        }
    }
}
