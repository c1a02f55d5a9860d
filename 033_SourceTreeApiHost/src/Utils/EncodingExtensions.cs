using System;
using System.Text;

namespace SourceTree.Utils
{
    public static class EncodingExtensions
    {
        /// <summary>
        /// The basic-authentication token: base64 of "user:secret" in UTF-8.
        /// </summary>
        public static string Tokenize(this string user, string secret)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + secret));
        }
    }
}
