/*
 * Runs an OpenSSH ssh-agent from the selected Git installation and loads private keys into it
 * through a helper batch file. Launch kills any earlier agent, runs ssh-agent, reads the socket
 * path from its output and finds its process ID by start time. Kill clears these values, and
 * SetEnvironment and AddOpenSshKeyImpl pass them on as SSH_AGENT_PID and SSH_AUTH_SOCK, so Launch
 * must run before keys are added. Key paths are remembered in the LastSSHKeyPath setting as a ';'
 * separated list, which AddOpenSshKey replaces and AddExtraOpenSshKey extends.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using SourceTree.Composition;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTreeDispatcher = SourceTree.Scheduler.SourceTreeDispatcher;

#endregion

namespace SourceTree.Security
{
    [Export(typeof(ISshKeyAgent))]
    public class OpenSSHSshKeyAgent : ISshKeyAgent
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(OpenSSHSshKeyAgent));
        [ImportingConstructor]
        public OpenSSHSshKeyAgent(
            [NotNull] IConfigurationManager configurationManager,
            [NotNull] IDispatcher dispatcher,
            [NotNull] INotificationsManager notificationsManager)
        {
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => dispatcher);
            SourceTreeDispatcher = dispatcher;

            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
        }

        // OpenSSH Agent process ID
        public int? OpenSshAgentPid { get; private set; }

        // OpenSSH Agent socket into Unix tmp dir
        public string OpenSshAgentSock { get; private set; }

        // OpenSSH Agent start time
        public DateTime? OpenSshAgentStartTime { get; private set; }

        private string SystemInstallationPath
        {
            get { return Settings.Default.GitSystemPath;}
        }

        private string EmbeddedInstallationPath
        {
            get { return FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "git_local");}
        }

        /// <summary>
        /// A GitWhichOne value of 1 selects the system Git folder from the settings. Any other
        /// value selects the embedded copy in the git_local folder under the application data
        /// folder.
        /// </summary>
        private string HomePath
        {
            get
            {
                if (Settings.Default.GitWhichOne == 1)
                {
                    return SystemInstallationPath;
                }
                else
                {
                    return EmbeddedInstallationPath;
                }
            }
        }

        /// <summary>
        /// Returns the folder under the chosen Git root that GetBinPath finds holding
        /// ssh-agent.exe, or null when none does. Each read probes the file system again.
        /// </summary>
        private string BinPath
        {
            get
            {
                if (Settings.Default.GitWhichOne == 1)
                {
                    string path = GetBinPath(Settings.Default.GitSystemPath);
                    if (path != null)
                    {
                        return path;
                    }
                }
                else
                {
                    string path = GetBinPath(EmbeddedInstallationPath);
                    if (path != null)
                    {
                        return path;
                    }
                }
                return null;
            }
        }

        public string SshAgentPath
        {
            get { return FileHelper.CombinePath(BinPath, "ssh-agent.exe"); }
        }

        /// <summary>
        /// Builds a new dictionary for the ssh-agent process on each read. The dictionary holds
        /// only the variables set below, not a copy of the whole process environment.
        /// </summary>
        private StringDictionary CustomEnvironment
        {
            get
            {
                StringDictionary environment = new StringDictionary();

                string PathEnvironmentVariable = String.Empty;
                try
                {
                    PathEnvironmentVariable = Environment.GetEnvironmentVariable("PATH");
                }
                catch (Exception)
                {}

                string mingw32bin = FileHelper.CombinePath(HomePath, "mingw32\\bin");
                string mingw64bin = FileHelper.CombinePath(HomePath, "mingw64\\bin");
                string toolsDirectory = InstallationHelper.ToolsDirectory;
                PathEnvironmentVariable = $"{BinPath};{mingw32bin};{mingw64bin};{toolsDirectory};{PathEnvironmentVariable}";

                EnvironmentHelper.SetEnvironmentVariable("PATH", PathEnvironmentVariable, environment);

                string HomeEnvironmentVariable = String.Empty;
                try
                {
                    HomeEnvironmentVariable = Environment.GetEnvironmentVariable("HOME");
                }
                catch (Exception)
                {}

                // HOME is written only when it has to be derived, so an existing HOME is left out
                // of the dictionary. Otherwise HOMEDRIVE and HOMEPATH are joined with no
                // separator, so C: and \Users\me give C:\Users\me.
                if (String.IsNullOrEmpty(HomeEnvironmentVariable))
                {
                    try
                    {
                        string HomeDriveEnvironmentVariable = Environment.GetEnvironmentVariable("HOMEDRIVE");
                        string HomePathEnvironmentVariable = Environment.GetEnvironmentVariable("HOMEPATH");
                        if (!String.IsNullOrEmpty(HomeDriveEnvironmentVariable) && !String.IsNullOrEmpty(HomePathEnvironmentVariable))
                        {
                            HomeEnvironmentVariable = HomeDriveEnvironmentVariable + HomePathEnvironmentVariable;
                            EnvironmentHelper.SetEnvironmentVariable("HOME", HomeEnvironmentVariable, environment);
                        }
                    }
                    catch (Exception)
                    {}
                }
                // Last fallback, used when neither HOME nor the drive and path pair gave a value:
                // the user profile folder.
                if (String.IsNullOrEmpty(HomeEnvironmentVariable))
                {
                    HomeEnvironmentVariable = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    EnvironmentHelper.SetEnvironmentVariable("HOME", HomeEnvironmentVariable, environment);
                }

                if (Settings.Default.GitDisableSSLChecks)
                    EnvironmentHelper.SetEnvironmentVariable("GIT_SSL_NO_VERIFY", "1", environment);

                // PuTTY users get plink as Git's SSH program. Otherwise Git runs ssh with password
                // authentication turned off and unknown host keys accepted on first contact, while
                // keys that have changed are still refused.
                if (Settings.Default.SSHClientType == SSHClient.PuTTY)
                {
                    string plinkPath = FileHelper.CombinePath(InstallationHelper.PuttyDirectory, "plink.exe");
                    EnvironmentHelper.SetEnvironmentVariable("GIT_SSH", plinkPath, environment);
                }
                else
                {
                    EnvironmentHelper.SetEnvironmentVariable("GIT_SSH_COMMAND", "ssh -oPasswordAuthentication=no -oStrictHostKeyChecking=accept-new", environment);
                }

                return environment;
            }
        }

        /// <summary>
        /// Scans every running process for the stored ID. It is false before Launch, after Kill,
        /// when no ID was found, or once that process has exited.
        /// </summary>
        public bool IsAgentRunning
        {
            get
            {
                if (!OpenSshAgentPid.HasValue)
                    return false;

                foreach (Process p in Process.GetProcesses())
                {
                    if (p.Id == OpenSshAgentPid)
                    {
                        return true;
                    }
                }

                return false;

            }
        }

        /// <summary>
        /// True only when the SSH client setting equals OpenSSH, the value Type returns.
        /// </summary>
        public bool IsEnabled
        {
            get { return Settings.Default.SSHClientType == Type; }
        }

        public string DefaultSshKeyPath
        {
            get { return GetDefaultOpenSshKeyPath();}
        }

        public SSHClient Type
        {
            get { return SSHClient.OpenSSH; }
        }

        /// <summary>
        /// Always restarts by killing the previous agent before running a new one. Any exception
        /// after Kill is reported as an ssh-agent task failure rather than thrown.
        /// </summary>
        public void Launch(bool promptForKeyIfBlank, string keyfile)
        {
            Kill();

            try
            {
                // Launch ssh-agent
                RepoProcess sshagentprocess = new RepoProcess(SourceTreeDispatcher, null, this.NotificationsManager, SshAgentPath, Path.GetTempPath(), new System.Collections.Generic.List<string>(), CustomEnvironment,
                    true, null, null);
                sshagentprocess.Run(ProcessPriorityClass.Normal);

                // Extract SSH_AUTH_SOCK from ssh-agent output (SSH_AUTH_SOCK=/tmp/ssh-2YhJFCzoir7A/agent.2181; export SSH_AUTH_SOCK;)
#pragma warning disable SYSLIB1045 // Convert to 'GeneratedRegexAttribute'
                MatchCollection sockMatches = Regex.Matches(sshagentprocess.Output, "SSH_AUTH_SOCK=([^\\;]+);", RegexOptions.Compiled | RegexOptions.Multiline);
#pragma warning restore SYSLIB1045 // Convert to 'GeneratedRegexAttribute'
                // If the output has no SSH_AUTH_SOCK=...; text, the socket stays null because Kill
                // cleared it, and SetEnvironment then skips SSH_AUTH_SOCK.
                if (sockMatches.Count > 0 && sockMatches[0].Groups.Count > 1)
                {
                    OpenSshAgentSock = sockMatches[0].Groups[1].Value;
                }

                // Extract ssh-agent PID
                OpenSshAgentPid = GetSSHAgentId(sshagentprocess);

                // Add keyfile to ssh-agent
                // Make sure to check for null instead of isnullorempty so that avoiding passing keyfile blank
                // will avoid prompting for keyfile.
                if (keyfile == null)
                {
                    // Saved keys may be a ';' separated list; AddOpenSshKey splits it and loads the
                    // usable ones. A setting with none usable loads nothing and is kept, as before.
                    string lastKeyPath = Settings.Default.LastSSHKeyPath;
                    if (!string.IsNullOrEmpty(lastKeyPath) && lastKeyPath.Split(new char[] { ';' }).Any(k => !string.IsNullOrEmpty(k) && FileHelper.FileExists(k) && !k.EndsWith(".ppk", StringComparison.OrdinalIgnoreCase)))
                    {
                        AddOpenSshKey();
                        return;
                    }
                    // An empty string, unlike null, passes the check below and reaches
                    // AddOpenSshKey, which then neither prompts nor adds a key. Only a null
                    // setting goes on to the default key.
                    if (lastKeyPath != null)
                        keyfile = string.Empty;
                }

                if (keyfile == null)
                    keyfile = GetDefaultOpenSshKeyPath();

                // Trace with keyfile null, the setting null and no default key: with
                // promptForKeyIfBlank true, AddOpenSshKey(null) asks the user to browse, and with
                // it false nothing is added. A default key that was found is always added.
                if ((keyfile != null) || promptForKeyIfBlank)
                    AddOpenSshKey(keyfile);
            }
            catch (Exception e)
            {
                GeneralHelper.HandleGeneralTaskFailure(SourceTreeDispatcher, String.Empty, "ssh-agent", -1, DebugTools.FullExceptionMessage(e), true);
            }
        }

        /// <summary>
        /// Finds the agent by start time: the first process whose name starts with ssh-agent and
        /// whose start time matches to the second is taken. Returns null if none matches or the
        /// launched process has no start time.
        /// </summary>
        private int? GetSSHAgentId(RepoProcess sshagentprocess)
        {
            int? agentprocessId = null;
            // Stored even when no matching process is found, so OpenSshAgentStartTime can be set
            // while OpenSshAgentPid stays null.
            this.OpenSshAgentStartTime = sshagentprocess.StartTime;
            if (OpenSshAgentStartTime != null)
            {
                try
                {
                    DateTime pDate = OpenSshAgentStartTime.Value;
                    var process = (from p in Process.GetProcesses()
                        where p.ProcessName.StartsWith("ssh-agent")
                              && p.StartTime.Date == pDate.Date
                              && p.StartTime.Hour == pDate.Hour
                              && p.StartTime.Minute == pDate.Minute
                              && p.StartTime.Second == pDate.Second
                        select p).FirstOrDefault();
                    if (process != null)
                        agentprocessId = process.Id;
                }
                catch (System.ComponentModel.Win32Exception wexp)
                {
                    Logger.Log(LogLevel.Error, "Error reading process 'ssh-agent'.", wexp.Message);
                    string exceptionMsg = DebugTools.FullExceptionMessage(wexp);
                    exceptionMsg += "\nSourcetree not able to access 'ssh-agent' process. It looks like that 'ssh-agent' is automatically started as an Administrator.\nPlease stop 'OpenSSH Authentication Agent' service (in Services in the Task Manager) and try again to launch Sourcetree.";
                    GeneralHelper.HandleGeneralTaskFailure(SourceTreeDispatcher, String.Empty, "ssh-agent", -1, exceptionMsg, true);
                }
            }

            return agentprocessId;
        }

        /// <summary>
        /// Kills the process with the stored ID if it is still listed, then clears the ID, socket
        /// and start time in every case, so later calls see no agent.
        /// </summary>
        public void Kill()
        {
            if (OpenSshAgentPid != null)
            {
                foreach (Process p in Process.GetProcesses())
                {
                    if (p.Id == OpenSshAgentPid)
                    {
                        p.Kill();
                    }
                }
            }

            OpenSshAgentStartTime = null;
            OpenSshAgentPid = null;
            OpenSshAgentSock = null;
        }

        /// <summary>
        /// Copies agent details into a caller's environment dictionary. Each variable is set only
        /// when known, so calling this before Launch adds nothing.
        /// </summary>
        public void SetEnvironment(StringDictionary env)
        {
            if (OpenSshAgentPid.HasValue)
                EnvironmentHelper.SetEnvironmentVariable("SSH_AGENT_PID", OpenSshAgentPid.ToString(), env);

            if (OpenSshAgentSock != null)
                EnvironmentHelper.SetEnvironmentVariable("SSH_AUTH_SOCK", OpenSshAgentSock, env);
        }

        /// <summary>
        /// Probes four layouts under rootPath in a fixed order and returns the first folder holding
        /// ssh-agent.exe, or null when none does. A root with both mingw32 and usr agents yields
        /// mingw32\bin.
        /// </summary>
        private string GetBinPath(string rootPath)
        {
            //  check for 32-bit Git
            string binPath = FileHelper.CombinePath(rootPath, "mingw32\\bin");
            if (FileHelper.FileExists(FileHelper.CombinePath(binPath, "ssh-agent.exe")))
            {
                Logger.LogDebug("Using system bin path [{0}]", binPath);
                return binPath;
            }

            //  check for 64-bit Git
            binPath = FileHelper.CombinePath(rootPath, "mingw64\\bin");
            if (FileHelper.FileExists(FileHelper.CombinePath(binPath, "ssh-agent.exe")))
            {
                Logger.LogDebug("Using system bin path [{0}]", binPath);
                return binPath;
            }

            //  check for Git for Windows 2.x
            binPath = FileHelper.CombinePath(rootPath,"usr\\bin");
            if (FileHelper.FileExists(FileHelper.CombinePath(binPath, "ssh-agent.exe")))
            {
                Logger.LogDebug("Using system bin path [{0}]", binPath);
                return binPath;
            }

            //  check for Git for Windows 1.x
            binPath = FileHelper.CombinePath(rootPath,"bin");
            if (FileHelper.FileExists(FileHelper.CombinePath(binPath, "ssh-agent.exe")))
            {
                Logger.LogDebug("Using system bin path [{0}]", binPath);
                return binPath;
            }

            return null;
        }

        /// <summary>
        /// A null keyfile means load the saved keys: every existing non-.ppk entry in the ';'
        /// separated setting is added and the setting is left as is. If none are usable, the
        /// default key is used, and if that is missing too the user is asked to browse. An empty
        /// string skips both steps and adds nothing.
        /// </summary>
        public void AddOpenSshKey(string keyfile = null)
        {
            if (keyfile == null)
            {
                string lastKeyPath = Settings.Default.LastSSHKeyPath;
                bool gotLastKeys = false;
                if (!string.IsNullOrEmpty(lastKeyPath))
                {
                    string[] lastKeys = lastKeyPath.Split(new char[] { ';' });
                    foreach (string lastKey in lastKeys)
                    {
                        if (!string.IsNullOrEmpty(lastKey) && FileHelper.FileExists(lastKey) && !lastKey.EndsWith(".ppk", StringComparison.OrdinalIgnoreCase))
                        {
                            AddOpenSshKeyImpl(lastKey);
                            gotLastKeys = true;
                        }
                    }
                }

                if (gotLastKeys)
                    return;

                keyfile = GetDefaultOpenSshKeyPath();
            }

            if (keyfile == null)
            {
                if (NotificationsManager.ShowNotificationDialogWithYesConfirmation(Localisation.Messages.AskBrowseForSshKeyTitle, Localisation.Messages.AskBrowseForSshKeyMsg))
                {
                    keyfile = WindowsOSHelper.BrowseForFile(Localisation.Messages.BrowseOpenSSHKeyFileMsg);
                }
            }

            // Overwrites the saved list with this one path, so an earlier value such as a;b
            // becomes just the new key.
            if (!string.IsNullOrEmpty(keyfile))
            {
                AddOpenSshKeyImpl(keyfile);

                // Store last used private key path for application reuse
                Settings.Default.LastSSHKeyPath = keyfile;
                ConfigurationManager.SaveSettings();
            }
        }

        /// <summary>
        /// Unlike AddOpenSshKey, always asks for a file and appends it to the saved list instead of
        /// replacing it, so a;b plus c gives a;b;c. The path is appended even if it is already in
        /// the list.
        /// </summary>
        public void AddExtraOpenSshKey()
        {
            string keyfile = WindowsOSHelper.BrowseForFile(Localisation.Messages.BrowseOpenSSHKeyFileMsg);
            if (!string.IsNullOrEmpty(keyfile))
            {
                AddOpenSshKeyImpl(keyfile);

                // Store last used private key path for application reuse
                string lastKeyPath = Settings.Default.LastSSHKeyPath;
                if (!string.IsNullOrEmpty(lastKeyPath))
                    lastKeyPath = $"{lastKeyPath};{keyfile}";
                else
                    lastKeyPath = keyfile;

                Settings.Default.LastSSHKeyPath = lastKeyPath;
                ConfigurationManager.SaveSettings();
            }
        }

        /// <summary>
        /// Looks for id_rsa, then id_dsa, then identity in the .ssh folder of the user profile and
        /// returns the first that exists. Returns null when none exists or the lookup throws.
        /// </summary>
        private string GetDefaultOpenSshKeyPath()
        {
            try
            {
                string pathHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string keyfile = FileHelper.CombinePath(pathHome, ".ssh\\id_rsa");
                if (!FileHelper.FileExists(keyfile))
                    keyfile = FileHelper.CombinePath(pathHome, ".ssh\\id_dsa");
                if (!FileHelper.FileExists(keyfile))
                    keyfile = FileHelper.CombinePath(pathHome, ".ssh\\identity");

                if (FileHelper.FileExists(keyfile))
                    return keyfile;
            }
            catch (Exception)
            {}

            return null;
        }

        /// <summary>
        /// Loads one key by starting openssh_add.cmd from the tools folder through cmd, with the
        /// agent ID, socket and Git bin folder in its environment. It does not wait for the
        /// process, so the key may not be in the agent when this returns; only a failure to start
        /// is reported.
        /// </summary>
        public void AddOpenSshKeyImpl(string keyfile)
        {
            if (!string.IsNullOrEmpty(keyfile))
            {
                //  ssh-add doesn't run by default on Windows because the console windows are attached to msysgit processes
                //  we need to create a cmd window and redirect streams to get ssh-add to run
                string cmd = FileHelper.CombinePath(InstallationHelper.ToolsDirectory, "openssh_add.cmd");

                //  wrap the key path in quotes so spaces and shell characters are passed literally
                keyfile = $"\"{keyfile.Replace("\"", string.Empty)}\"";

                // The script path is quoted only when it contains whitespace, while the key is
                // always quoted. The whole command is then wrapped once more for /C, giving /C
                // "script "key"".
                if (Regex.IsMatch(cmd, "\\s"))
                    cmd = $"\"{cmd}\"";

                //  the batch file must be run from a cmd window to print properly
                ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd");
                processStartInfo.Arguments = $"/C \"{cmd} {keyfile}\"";
                processStartInfo.UseShellExecute = false;

                // Values come from the last Launch; this method does not check whether an agent is
                // running.
                EnvironmentHelper.SetEnvironmentVariable("SSH_AGENT_PID", OpenSshAgentPid.ToString(), processStartInfo.EnvironmentVariables);
                EnvironmentHelper.SetEnvironmentVariable("SSH_AUTH_SOCK", OpenSshAgentSock, processStartInfo.EnvironmentVariables);

                string pathEnvironment = Environment.GetEnvironmentVariable("PATH");
                // Only BinPath is prepended here, not the mingw and tools folders that
                // CustomEnvironment adds.
                pathEnvironment = $"{BinPath};{pathEnvironment}";
                EnvironmentHelper.SetEnvironmentVariable("PATH", pathEnvironment, processStartInfo.EnvironmentVariables);

                try
                {
                    Process.Start(processStartInfo);
                }
                catch (Exception e)
                {
                    GeneralHelper.HandleGeneralTaskFailure(SourceTreeDispatcher, String.Empty, "ssh-add", -1, DebugTools.FullExceptionMessage(e), true);
                }
            }
        }

        public IConfigurationManager ConfigurationManager { get; }

        public IDispatcher SourceTreeDispatcher { get; }

        public INotificationsManager NotificationsManager { get; }
    }

}
