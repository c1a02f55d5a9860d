/*
 * LaunchSshAgent and IsSshAgentRunning overloads select by SSHClient, by key file, or take
 * neither; GetAgent returns the ISshKeyAgent for a client, and SetEnvironment accepts the same
 * StringDictionary type the agent does.
 */
using System.Collections.Specialized;
using SourceTree.Api.Utils;
using SourceTree.Shared;

namespace SourceTree.Security
{
    [ExperimentalApi()]
    public interface ISshKeyManager
    {
        void LaunchSshAgent(bool promptForKeyIfBlank);

        void LaunchSshAgent(bool promptForKeyIfBlank, SSHClient client);

        void LaunchSshAgent(bool promptForKeyIfBlank, string KeyFile);

        bool IsSshAgentRunning();

        bool IsSshAgentRunning(SSHClient client);

        void KillSshAgent();

        string GetDefaultSshKeyPath { get; }

        void SetEnvironment(StringDictionary env);

        ISshKeyAgent GetAgent(SSHClient client);
    }
}
