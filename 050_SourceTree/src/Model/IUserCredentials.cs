/*
 * User account details, cloneable through ICloneable. The authentication scheme is read-only, and
 * GetSecretKey returns a key for a base URI and user name.
 */
using System;
using SourceTree.Web;

namespace SourceTree.Model
{
    public interface IUserCredentials : ICloneable
    {
        string Username { get; set; }

        string DisplayName { get; set; }

        string Email { get; set; }

        string EmailHash { get; set; }

        IAuthenticationScheme AuthenticationScheme { get; }

        string AvatarURL { get; set; }

        string Id { get; set; }

        string GetSecretKey(string baseUri, string username);
    }
}
