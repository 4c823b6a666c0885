using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Networking;

namespace Auth.OAuth
{
    /// <summary>
    /// The OAuth flows' small pieces: the PKCE verifier and its S256 challenge, reading the query
    /// of a redirect URL, and log text that hides tokens.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// 32 random bytes as base64url: 43 characters, within PKCE's 43 to 128.
        /// </summary>
        public static string CreateCodeVerifier()
        {
            var bytes = new byte[32];
            RandomNumberGenerator.Fill(bytes);
            return Base64Url(bytes);
        }

        public static string CreateCodeChallenge(string codeVerifier)
        {
            using (var sha256 = SHA256.Create())
            {
                return Base64Url(sha256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }
        }

        public static string DescribeWebAuthSessionFailure(string error, float secondsShown)
        {
            return $"Web sign-in failed after {secondsShown:0.0}s: {error}";
        }

        /// <summary>
        /// Both the query and the fragment are read, as providers return values in either. A URL
        /// with neither gives an empty collection.
        /// </summary>
        public static NameValueCollection ParseQueryString(this string url)
        {
            var result = new NameValueCollection();
            int start = url.IndexOfAny(new[] { '?', '#' });
            if (start < 0) return result;

            foreach (string pair in url.Substring(start + 1).Split('&', '#', '?'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                result.Add(key, value);
            }

            return result;
        }

        /// <summary>
        /// Replaces the value of every "..._token" member of a JSON token response.
        /// </summary>
        public static string CensorTokenResponse(string message)
        {
            return message == null ? null : Regex.Replace(message, "(\"[a-z_]*token\"\\s*:\\s*\")[^\"]*(\")", "$1***$2");
        }

        /// <summary>
        /// The request's error with the server's reply when it sent one.
        /// </summary>
        public static string GetError(this UnityWebRequest request)
        {
            string body = request.downloadHandler?.text;
            return string.IsNullOrEmpty(body) ? request.error : $"{request.error}: {body}";
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
