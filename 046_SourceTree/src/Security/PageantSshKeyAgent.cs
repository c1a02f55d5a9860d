/*
 * Runs PuTTY's pageant agent with a .ppk key and tracks the pageant processes it starts itself in
 * a list, which decides IsAgentRunning and what Kill stops. Launch picks the key from its
 * argument, the saved LastSSHKeyPath setting or a browse dialog. It then starts pageant only if no
 * process named pageant is already running. SetEnvironment adds only PLINK_PROTOCOL=ssh to a
 * caller's environment.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using SourceTree.Composition;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Shared;
using SourceTree.Utils;

#endregion

namespace SourceTree.Security
{
    [Export(typeof(ISshKeyAgent))]
    public class PageantSshKeyAgent : ISshKeyAgent
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(PageantSshKeyAgent));
        /// <summary>
        /// Pageant processes started by this instance. The list is emptied only by Kill, so a
        /// process that has exited still counts as running.
        /// </summary>
        private readonly List<Process> processes = new List<Process>();

        [ImportingConstructor]
        public PageantSshKeyAgent(
            [NotNull] IConfigurationManager configurationManager,
            [NotNull] INotificationsManager notificationsManager)
        {
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
        }

        public SSHClient Type
        {
            get { return SSHClient.PuTTY; }
        }

        public bool IsEnabled
        {
            get { return Settings.Default.SSHClientType == SSHClient.PuTTY; }
        }

        public bool IsAgentRunning
        {
            get { return processes.Count > 0; }
        }

        /// <summary>
        /// Same search as for OpenSSH keys but for .ppk files: id_rsa.ppk, then id_dsa.ppk, then
        /// identity.ppk under .ssh in the user profile, otherwise null.
        /// </summary>
        public string DefaultSshKeyPath
        {
            get
            {
                try
                {
                    string sshpath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    string keyfile = FileHelper.CombinePath(sshpath, ".ssh\\id_rsa.ppk");
                    if (!FileHelper.FileExists(keyfile))
                        keyfile = FileHelper.CombinePath(sshpath, ".ssh\\id_dsa.ppk");
                    if (!FileHelper.FileExists(keyfile))
                        keyfile = FileHelper.CombinePath(sshpath, ".ssh\\identity.ppk");

                    if (FileHelper.FileExists(keyfile))
                        return keyfile;
                }
                catch (Exception)
                { }

                return null;
            }
        }

        public void Launch(bool promptForKeyIfBlank, string keyfile)
        {
            Kill();

            if (keyfile == null)
            {
                string lastKeyPath = Settings.Default.LastSSHKeyPath;
                // The whole setting is tested as one path and not split on ';', so only a single
                // existing .ppk file is reused.
                if (!string.IsNullOrEmpty(lastKeyPath) && FileHelper.FileExists(lastKeyPath) && lastKeyPath.EndsWith(".ppk", StringComparison.OrdinalIgnoreCase))
                {
                    keyfile = lastKeyPath;
                    if (promptForKeyIfBlank)
                    {
                        NotificationsManager.ShowNotificationDialogWithOKConfirmation(Localisation.Messages.DisplayExistingSshKeyTitle,
                            Localisation.Messages.DisplayExistingSshKeyMessage, keyfile);
                    }
                }
                else if (promptForKeyIfBlank)
                {
                    if (NotificationsManager.ShowNotificationDialogWithYesConfirmation(Localisation.Messages.AskBrowseForSshKeyTitle,
                        Localisation.Messages.AskBrowseForSshKeyMsg))
                    {
                        keyfile = WindowsOSHelper.BrowseForFile(Localisation.Messages.BrowseSSHPuttyKeyFileMsg, null, ".ppk", "PuTTY key files (*.ppk)|*.ppk");
                        if (!string.IsNullOrEmpty(keyfile))
                        {
                            // Store last used private key path for application reuse
                            Settings.Default.LastSSHKeyPath = keyfile;
                            ConfigurationManager.SaveSettings();
                        }
                    }
                }
            }

            string pageant = FileHelper.CombinePath(InstallationHelper.PuttyDirectory, "pageant.exe");

            // Check already running pageant process
            Process[] processlist = Process.GetProcesses();
            // If any process whose name starts with pageant, in any case, is already running,
            // including one not started here, nothing is started. The chosen key is not loaded and
            // the list stays empty.
            if (!processlist.Any(p => p.ProcessName != null && p.ProcessName.StartsWith("pageant", StringComparison.InvariantCultureIgnoreCase)))
            {
                // No Pageant process running, start new process
                if (!string.IsNullOrEmpty(keyfile))
                {
                    // Quoted only when the path has whitespace, so C:\My Keys\id.ppk reaches
                    // pageant as one argument.
                    if (Regex.IsMatch(keyfile, "\\s"))
                        keyfile = $"\"{keyfile}\"";

                    Process processStart = Process.Start(pageant, keyfile);
                    processes.Add(processStart);
                }
                else
                {
                    Process processStart = Process.Start(pageant);
                    processes.Add(processStart);
                }
            }


        }

        /// <summary>
        /// Stops only processes in the list. Kill failures are swallowed, and the finally block
        /// removes each process regardless. The loop runs over a copy, so removing items during it
        /// is allowed.
        /// </summary>
        public void Kill()
        {
            if (this.IsAgentRunning)
            {
                foreach (Process p in processes.ToArray())
                {
                    try
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch {}
                    }
                    finally
                    {
                        processes.Remove(p);
                    }
                }
            }
        }

        /// <summary>
        /// Only PLINK_PROTOCOL is set; unlike the OpenSSH agent, no agent ID or socket is passed.
        /// </summary>
        public void SetEnvironment(StringDictionary env)
        {
            EnvironmentHelper.SetEnvironmentVariable("PLINK_PROTOCOL", "ssh", env);
        }

        /// <summary>
        /// Starts PuTTYgen from the PuTTY folder without adding it to the list, so Kill does not
        /// stop it.
        /// </summary>
        public void LaunchPuttyGen()
        {
            string puttygen = FileHelper.CombinePath(InstallationHelper.PuttyDirectory, "puttygen.exe");
            Process.Start(puttygen);
        }

        public IConfigurationManager ConfigurationManager { get; }
        public INotificationsManager NotificationsManager { get; }
    }
}
