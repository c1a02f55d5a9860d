/*
 * Loads, saves and runs user-defined external commands. The action list is read lazily from
 * customactions.xml in the application data folder and then cached. Saving replaces the cache,
 * writes the file and raises CustomActionsUpdated. Running an action expands $SHA, $FILE, $BRANCH
 * and $REPO in its parameters, starts the target as a RepoProcess, and shows its output either in
 * a standalone process window or in the repository's tab. Only one action runs at a time, tracked
 * by a flag that the process's Completed event clears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View;
using SourceTree.View.Process;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.CustomActions
{
    [Export(typeof (ICustomActionsManager))]
    public class CustomActionsManager : ICustomActionsManager
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof (CustomActionsManager));


        public const string _customActionsFilename = "customactions.xml";


        /// <summary>
        /// Keywords paired with their localized descriptions. PerformCustomAction hard-codes its
        /// own substitutions and does not read this list.
        /// </summary>
        public static readonly List<CustomActionKeyword> CustomActionKeywords = new List<CustomActionKeyword>()
        {
            new CustomActionKeyword("$SHA", Messages.CustomActionShaDescription),
            new CustomActionKeyword("$REPO", Messages.CustomActionRepoDescription),
            new CustomActionKeyword("$FILE", Messages.CustomActionFileDescription),
            new CustomActionKeyword("$BRANCH", Messages.CustomActionBranchDescription)
        };


        [ImportingConstructor]
        public CustomActionsManager(IConfigurationManager configurationManager, IDispatcher dispatcher, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager, IProcessDialogViewManager processDialogViewManager)
        {
            Require.ArgumentNotNull(() => configurationManager);
            Require.ArgumentNotNull(() => dispatcher);
            Require.ArgumentNotNull(() => sshKeyManager);
            Require.ArgumentNotNull(() => notificationsManager);
            Require.ArgumentNotNull(() => processDialogViewManager);

            ConfigurationManager = configurationManager;
            Dispatcher = dispatcher;
            SSHKeyManager = sshKeyManager;
            NotificationsManager = notificationsManager;
            ProcessDialogViewManager = processDialogViewManager;
        }


        public IConfigurationManager ConfigurationManager { get; }

        public IDispatcher Dispatcher { get; }

        public ISshKeyManager SSHKeyManager { get; }

        public INotificationsManager NotificationsManager { get; }

        public IProcessDialogViewManager ProcessDialogViewManager { get; }

        public List<CustomAction> CustomActions
        {
            get
            {
                // The load happens once. LoadCustomActions returns an empty list rather than null
                // when the file is missing or unreadable, so a failed load is not retried on later
                // reads.
                if (_customActions == null)
                {
                    _customActions = LoadCustomActions();
                }

                return _customActions;
            }
        }

        public event EventHandler<EventArgs> CustomActionsUpdated;


        public void PerformCustomAction(CustomAction action, Repository repo = null, List<string> commitShas = null, List<string> files = null)
        {
            // Does nothing when the action is null, its target is empty, or another action is
            // still running.
            if (action != null && !String.IsNullOrEmpty(action.Target) && !_isRunningCustomAction)
            {
                _isRunningCustomAction = true;

                var parmas = new List<string>();
                if (!String.IsNullOrEmpty(action.Parameters))
                {
                    // Splits on whitespace only outside a '...' or "..." span, so a quoted span
                    // stays one parameter. For example, "-m 'a b' $FILE" gives
                    // three parts: "-m", "'a b'" and "$FILE". The quotes themselves are kept in
                    // the part.
                    var parameters = Regex.Split(action.Parameters, @"\s(?=(?:[^'""]*(?:'[^']*'|""[^""]*""))*[^'""]*$)");
                    foreach (var originalParam in parameters)
                    {
                        var paramsBuilder = new StringBuilder(originalParam);

                        // replace SHAs keywords
                        if (commitShas != null && commitShas.Count > 0)
                        {
                            // A parameter that is exactly "$SHA" expands into one argument per
                            // selected commit, and continue skips the other replacements for it. A
                            // "$SHA" embedded in a longer parameter becomes only the first SHA.
                            // For example, with SHAs a1 and b2, "$SHA" gives the two arguments a1
                            // and b2, while "--rev=$SHA" gives "--rev=a1". With no SHAs, the
                            // keyword is left in the text unchanged.
                            if (String.Equals(originalParam, "$SHA"))
                            {
                                parmas.AddRange(commitShas);
                                continue;
                            }
                            paramsBuilder.Replace("$SHA", commitShas[0]);
                        }

                        // replace files keywords
                        if (files != null && files.Count > 0)
                        {
                            // Follows the same rule as $SHA: an exact "$FILE" expands to every
                            // file, an embedded one takes the first file, and with no files the
                            // keyword stays as it is.
                            if (String.Equals(originalParam, "$FILE"))
                            {
                                parmas.AddRange(files);
                                continue;
                            }
                            paramsBuilder.Replace("$FILE", files[0]);
                        }

                        // replace branch keyword
                        if (repo != null && originalParam.Contains("$BRANCH"))
                        {
                            // Replaced only when a repository is given. Without one, $BRANCH and
                            // $REPO pass through literally.
                            paramsBuilder.Replace("$BRANCH", repo.CurrentBranch);
                        }

                        // replace repo keyword
                        if (repo != null)
                        {
                            paramsBuilder.Replace("$REPO", repo.Path);
                        }
                        parmas.Add(paramsBuilder.ToString());
                    }
                }
                // The working directory is the repository path, or the system temp folder when
                // there is no repository. IsSilent maps to CreateNoWindow.
                var proc = new RepoProcess(Dispatcher, SSHKeyManager, NotificationsManager, action.Target, repo != null ? repo.Path : Path.GetTempPath(), parmas, new System.Collections.Specialized.StringDictionary(), false)
                {
                    CreateNoWindow = action.IsSilent
                };
                // Clears the running flag when the process completes. Until then, further calls to
                // PerformCustomAction are ignored.
                proc.Completed += (s, e) => _isRunningCustomAction = false;

                // Without a repository there is no tab to host the output, so a standalone
                // ProcessWindow is used. OpenInSeparateWindow forces the same choice.
                if (repo == null || action.OpenInSeparateWindow)
                {
                    var processWindow = new ProcessWindow();
                    var windowVm = new ProcessWindowViewModel(repo, ProcessDialogViewManager); //we want a process window that can only handle 1 process
                    processWindow.DataContext = windowVm;
                    processWindow.Owner = GeneralHelper.GetCurrentWindow();
                    processWindow.Show();
                    windowVm.BeginProcess(action.Caption, new List<IRepoProcess>() {proc}, action.ShowFullOutput);
                }
                else
                {
                    var tabs = AppRoot.Current.RepositoryTabContainerViewModel;
                    // Opens or activates the repository's tab in project view and runs the process
                    // in that tab's process dialog.
                    tabs.AddOrActivate(repo.Path, RepoViewMode.ProjectView);
                    tabs.SelectedRepoTabViewModel.BeginNewProcessDialogAsync(new List<IRepoProcess>() {proc}, action.Caption, true, true, action.ShowFullOutput);
                }
            }
        }

        public void SaveCustomActions(List<CustomAction> list, string folder = null)
        {
            // The cache is replaced even when saving to another folder, so CustomActions then
            // returns the list just saved.
            _customActions = list;
            string actionsFull = FileHelper.CombinePath(folder ?? ConfigurationManager.ApplicationDataFolder, _customActionsFilename);
            var ser = new XmlSerializer(typeof (List<CustomAction>), new[] {typeof (CustomAction)});
            // The file is written atomically through FileHelper, and only then are listeners
            // notified.
            FileHelper.WriteFileAtomically(actionsFull, s => ser.Serialize(s, list));
            CustomActionsUpdated?.Invoke(this, EventArgs.Empty);
        }

        private List<CustomAction> LoadCustomActions()
        {
            string folder = ConfigurationManager.ApplicationDataFolder;
            string actionsFull = FileHelper.CombinePath(folder, _customActionsFilename);
            List<CustomAction> list = null;
            if (FileHelper.FileExists(actionsFull))
            {
                var ser = new XmlSerializer(typeof (List<CustomAction>), new[] {typeof (CustomAction)});
                try
                {
                    using (Stream stream = File.OpenRead(actionsFull))
                        list = (List<CustomAction>) ser.Deserialize(stream);
                }
                catch (Exception exc)
                {
                    // Errors are logged rather than thrown, and the caller gets an empty list.
                    Logger.LogError("Failed to load custom actions: {0}", DebugTools.FullExceptionMessage(exc));
                }
            }
            return list ?? new List<CustomAction>();
        }


        private List<CustomAction> _customActions;
        private bool _isRunningCustomAction = false;
    }
}
