using System.Security.Cryptography;
using System.Text;

namespace Auth.OAuth.Utils
{
    public static class Md5
    {
        /// <summary>
        /// The MD5 of the text's UTF-8 bytes as 32 lower-case hex digits.
        /// </summary>
        public static string ComputeHash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder(32);
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
