/*
 * Controls one SSH agent of an SSHClient kind: Launch takes a key file and whether to prompt when
 * blank, Kill stops it, SetEnvironment takes a StringDictionary.
 */
using System.Collections.Specialized;
using SourceTree.Api.Utils;
using SourceTree.Shared;

namespace SourceTree.Security
{
    [ExperimentalApi()]
    public interface ISshKeyAgent
    {
        bool IsEnabled { get; }

        bool IsAgentRunning { get; }

        string DefaultSshKeyPath { get; }

        SSHClient Type { get; }

        void Launch(bool promptForKeyIfBlank, string keyfile);

        void Kill();

        void SetEnvironment(StringDictionary env);
    }
}
