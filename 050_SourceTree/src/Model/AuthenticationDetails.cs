/*
 * Success flag, user name and SecureString password; Success defaults to false.
 */
using System.Security;

namespace SourceTree.Model
{
    public struct AuthenticationDetails
    {
        public bool Success;
        public string User;
        public SecureString Password;
    }
}
