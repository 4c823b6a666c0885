using System;
using System.Text;

namespace Auth.OAuth
{
    /// <summary>
    /// A JSON web token split into its parts; the payload is decoded but its signature is not
    /// checked here (the portal checks the token it is sent).
    /// </summary>
    public class JWT
    {
        public string Header { get; }
        public string Payload { get; }
        public string Signature { get; }

        public JWT(string token)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 3) throw new FormatException("A JWT has three parts.");

            Header = Decode(parts[0]);
            Payload = Decode(parts[1]);
            Signature = parts[2];
        }

        private static string Decode(string base64Url)
        {
            string base64 = base64Url.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
