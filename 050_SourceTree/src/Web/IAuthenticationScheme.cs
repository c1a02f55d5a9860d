/*
 * Describes an authentication scheme by name, description and header prefix; NewCredentials builds
 * IUserCredentials from a username.
 */
using System;
using SourceTree.Model;

namespace SourceTree.Web
{
    public interface IAuthenticationScheme
    {
        string Name { get; }

        string Description { get; }

        string HeaderValuePrefix { get; }

        bool UsernameIsRequired { get; }

        bool IsAppPasswordSupported { get; set; }

        IUserCredentials NewCredentials(String username);
    }
}
