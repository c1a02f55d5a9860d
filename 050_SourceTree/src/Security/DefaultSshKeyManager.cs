/*
 * Routes SSH agent requests to one of the imported ISshKeyAgent instances, picked by client type.
 * Calls without a type go to the agent that matches the SSHClientType setting, which is read again
 * on each call, so a changed setting applies at once. When no agent matches, launch and
 * environment calls do nothing and queries return false or null.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Configuration;
using SourceTree.Shared;

namespace SourceTree.Security
{
    /// <summary>
    /// Hands each request to the agent of the client chosen in SSHClientType (PuTTY's Pageant or
    /// OpenSSH's ssh-agent); an agent with no key given loads the last key path itself.
    /// </summary>
    [Export(typeof(ISshKeyManager))]
    public class DefaultSshKeyManager : ISshKeyManager
    {
        [ImportingConstructor]
        public DefaultSshKeyManager([ImportMany] IEnumerable<ISshKeyAgent> agents, IConfigurationManager configurationManager)
        {
            // Turned into a list once, so Current and GetAgent scan the same fixed list on every
            // call.
            Agents = agents.ToList();
            ConfigurationManager = configurationManager;
        }

        public IReadOnlyList<ISshKeyAgent> Agents { get; }

        public IConfigurationManager ConfigurationManager { get; }

        private ISshKeyAgent Current => GetAgent(ConfigurationManager.GetSettingValue("SSHClientType", SSHClient.PuTTY));

        /// <summary>
        /// The first agent whose Type matches, or null when none does.
        /// </summary>
        public ISshKeyAgent GetAgent(SSHClient client) => Agents.FirstOrDefault(a => a.Type == client);

        public void LaunchSshAgent(bool promptForKeyIfBlank) => LaunchSshAgent(promptForKeyIfBlank, (string)null);

        public void LaunchSshAgent(bool promptForKeyIfBlank, SSHClient client) => GetAgent(client)?.Launch(promptForKeyIfBlank, null);

        public void LaunchSshAgent(bool promptForKeyIfBlank, string KeyFile) => Current?.Launch(promptForKeyIfBlank, KeyFile);

        /// <summary>
        /// Comparing with true turns a missing agent into false.
        /// </summary>
        public bool IsSshAgentRunning() => Current?.IsAgentRunning == true;

        public bool IsSshAgentRunning(SSHClient client) => GetAgent(client)?.IsAgentRunning == true;

        /// <summary>
        /// Kills every running agent, not only the one the setting picks.
        /// </summary>
        public void KillSshAgent()
        {
            foreach (var agent in Agents.Where(a => a.IsAgentRunning))
                agent.Kill();
        }

        public string GetDefaultSshKeyPath => Current?.DefaultSshKeyPath;

        public void SetEnvironment(StringDictionary env) => Current?.SetEnvironment(env);
    }
}
