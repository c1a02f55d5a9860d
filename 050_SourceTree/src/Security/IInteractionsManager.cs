/*
 * Prompts for AuthenticationDetails, either username plus secret or only a secret for a known
 * username; SaveSecret leaves key construction to the makePersistenceKey function.
 */
using System;
using System.Security;
using SourceTree.Model;
using SourceTree.Api.Utils;

namespace SourceTree.Security
{
    [ExperimentalApi()]
    public interface IInteractionsManager
    {
        AuthenticationDetails PromptForUsernameAndSecret(string title, string message);

        AuthenticationDetails PromptForSecret(string username, string title, string message);

        void SaveSecret(string host, string category, Func<string, string, string> makePersistenceKey, AuthenticationDetails ret);
    }
}
