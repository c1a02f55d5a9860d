/*
 * Runs a dialog in which the user picks a patch file, checks its format, guesses how many leading
 * path parts to strip and a base folder, then applies it to the repository through a process
 * dialog. Setting File reads the file and runs the regex checks on a worker task; the results are
 * copied into the bound properties that the command predicates and RefreshOptions read. Confirm
 * picks either a GNU patch process or the handler's apply process, stops repository updates and
 * pushes a process dialog. VetoCloseDecision reads Git error output for rejected files, and
 * ApplyProcessCompleted pops that dialog, turns updates back on and then finishes or shows a
 * notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using SourceTree.Model;
using SourceTree.Scheduler;
using SourceTree.Localisation;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Utils;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;

using SourceTree.View.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// ViewModel for ApplyPatchDialog
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(Utils.ViewModelToViewConverter<ApplyPatchDialogViewModel, View.Dialogs.ApplyPatchDialog>))]
    public class ApplyPatchDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.GetLogger(typeof(ApplyPatchDialogViewModel));

        public ApplyPatchDialogViewModel(Repository repo,
                                         Action<AbstractDialogViewModel, int> completionAction,
                                         ICustomActionsManager customActionsManager,
                                         ISchedulerManager schedulerManager,
                                         IRepositoryManager repositoryManager,
                                         ITraceManager traceManager,
                                         IDispatcher sourceTreeDispatcher,
                                         IAccountManager accountManager,
                                         IFailureHandler failureHandler,
                                         IDvcsManager dvcsManager,
                                         IRepositoryMonitorManager repositoryMonitorManager,
                                         IFileListViewManager fileListViewManager,
                                         IFileListContainerViewManager fileListContainerViewManager,
                                         IDiffViewManager diffViewManager,
                                         IConfigurationManager configurationManager,
                                         IProcessDialogViewManager processDialogViewManager,
                                         IChangeSetViewManager changesetViewManager,
                                         INotificationsManager notificationsManager)
            : base(repo,
                   completionAction,
                   customActionsManager,
                   schedulerManager,
                   repositoryManager,
                   traceManager,
                   sourceTreeDispatcher,
                   accountManager,
                   failureHandler,
                   dvcsManager,
                   repositoryMonitorManager,
                   fileListViewManager,
                   fileListContainerViewManager,
                   diffViewManager,
                   configurationManager,
                   processDialogViewManager,
                   changesetViewManager,
                   notificationsManager)
        {
        }

        private PatchMode _applyMode;
        private string _basePath;
        private ICommand _browseFileCommand;
        private ICommand _cancelCommand;
        private bool _canDryRun;
        private ICommand _confirmCommand;
        private bool _dryRun;
        private ICommand _editFileCommand;
        private string _file;
        private bool _isCommit;
        private bool _isExtendedDiff;
        private bool _isValidPatchFile;
        private string _message;
        private bool _patchAnalysisInProgress;
        /// <summary>
        /// Holds the file names taken from "error: patch failed:" lines of the last Git apply that
        /// was not a dry run; null when there were none. VetoCloseDecision clears and fills it, and
        /// ApplyProcessCompleted reads it to decide whether to show the list.
        /// </summary>
        private List<string> _rejectedFilesInLastPatch;
        private int _stripLevel;

        public string File
        {
            get
            {
                return _file;
            }
            set
            {
                // The new path is stored first, because AnalysePatch reads it back through File.
                SetProperty(ref _file, value, "File");

                if (FileHelper.FileExists(value))
                {
                    // AnalysePatch is async void, so this setter returns before the analysis
                    // results reach the other properties.
                    AnalysePatch();
                }
                else
                {
                    IsValidPatchFile=false;
                    Message=Messages.PatchIsNotAPatch;
                }

                // Makes WPF ask the commands again, because CanExecuteConfirm and
                // CanExecuteEditFile depend on the path and on validity.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetProperty(ref _message, value, "Message");
            }
        }

        /// <summary>
        /// Passed to the patch process on Confirm. Analysis sets it to 0 or 1, since the probe loop
        /// stops before it can confirm level 2.
        /// </summary>
        public int StripLevel
        {
            get
            {
                return _stripLevel;
            }
            set
            {
                SetProperty(ref _stripLevel, value, "StripLevel");
            }
        }

        /// <summary>
        /// Set from analysis only when a file search under the repository found a match, as that
        /// file's folder relative to the repo root; otherwise analysis leaves it as the empty
        /// string.
        /// </summary>
        public string BasePath
        {
            get
            {
                return _basePath;
            }
            set
            {
                SetProperty(ref _basePath, value, "BasePath");
            }
        }

        public bool DryRun
        {
            get
            {
                return _dryRun;
            }
            set
            {
                SetProperty(ref _dryRun, value, "DryRun");
            }
        }

        public bool PatchAnalysisInProgress
        {
            get
            {
                return _patchAnalysisInProgress;
            }
            set
            {
                SetProperty(ref _patchAnalysisInProgress, value, "PatchAnalysisInProgress");
            }
        }

        public bool IsValidPatchFile
        {
            get
            {
                return _isValidPatchFile;
            }
            set
            {
                SetProperty(ref _isValidPatchFile, value, "IsValidPatchFile");
            }
        }

        public bool IsCommit
        {
            get
            {
                return _isCommit;
            }
            set
            {
                SetProperty(ref _isCommit, value, "IsCommit");
            }
        }

        public bool IsExtendedDiff
        {
            get
            {
                return _isExtendedDiff;
            }
            set
            {
                SetProperty(ref _isExtendedDiff, value, "IsExtendedDiff");
            }
        }

        public bool IsGitRepo
        {
            get
            {
                return Repo.RepoType == RepoType.Git;
            }
        }

        public PatchMode ApplyMode
        {
            get
            {
                return _applyMode;
            }
            set
            {
                SetProperty(ref _applyMode, value, "ApplyMode");
                // CanDryRun depends on the mode, so it is worked out again on every change.
                RefreshOptions();
            }
        }

        public bool CanDryRun
        {
            get
            {
                return _canDryRun;
            }
            set
            {
                SetProperty(ref _canDryRun, value, "CanDryRun");
            }
        }

        /// <summary>
        /// Each command is created lazily on first read and the same instance is reused after that.
        /// </summary>
        public ICommand BrowseFileCommand
        {
            get
            {
                if (_browseFileCommand == null)
                    _browseFileCommand = new RelayCommand(p => BrowseFile());
                return _browseFileCommand;
            }
        }

        public ICommand EditFileCommand
        {
            get
            {
                if (_editFileCommand == null)
                    _editFileCommand = new RelayCommand(p => EditFile(), p => CanExecuteEditFile());
                return _editFileCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(p => Cancel());
                return _cancelCommand;
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                if (_confirmCommand == null)
                    _confirmCommand = new RelayCommand(p => Confirm(), p => CanExecuteConfirm());
                return _confirmCommand;
            }
        }

        private void Cancel()
        {
            Finish(ReturnCodeCancel);
        }

        private void BrowseFile()
        {
            // The browser starts at the current patch path if there is one, otherwise at the
            // repository root.
            string initialPath = string.IsNullOrEmpty(File) ? Repo.Path : File;
            string file = WindowsOSHelper.BrowseForFile(Labels.ApplyPatch, initialPath, ".patch", "Patch files|*.patch;*.diff|All Files|*.*");
            // An empty result, as when the browser is cancelled, keeps the current File and does
            // not start a new analysis.
            if (!string.IsNullOrEmpty(file))
            {
                File=file;
            }
        }

        /// <summary>
        /// Reads the whole file on the calling thread, then runs AnalysePatchImpl on a task and
        /// applies its out values once the await resumes. A read failure marks the file invalid and
        /// returns before PatchAnalysisInProgress is set, so that flag is never left true by a bad
        /// file.
        /// </summary>
        private async void AnalysePatch()
        {
            string patchText = null;
            string line;

            try
            {
                Encoding encoding=EncodingHelper.GetDefaultEncoding();
                // Sets the shared default encoding used by EncodingTools before the stream is
                // opened.
                global::href.Utils.EncodingTools.DefaultEncoding=encoding;
                using (var stream = global::href.Utils.EncodingTools.OpenTextStream(
                    new System.IO.FileStream(File, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    )
                {
                    StringBuilder bld = new StringBuilder();
                    while ((line=stream.ReadLine())!=null)
                    {
                        bld.AppendLine(line);
                    }

                    patchText=bld.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to read patch file {0}", File);
                IsValidPatchFile=false;
                Message=Messages.PatchIsNotAPatch;
                return;
            }

            PatchAnalysisInProgress=true;

            int stripLevel = 0;
            string basePath = null;
            string msg = null;
            bool isCommit = false, isExtendedDiff = false;
            // The lambda writes the out parameters into these captured locals, and they are read
            // only after the task has finished.
            Task<bool> analyseTask = Task<bool>.Factory.StartNew(() => AnalysePatchImpl(patchText, out isCommit, out isExtendedDiff, out stripLevel, out basePath, out msg));
            await analyseTask;

            // Result does not block here because the task has already completed at the await.
            IsValidPatchFile=analyseTask.Result;
            Message=msg;
            // For an invalid file the strip level, base path and flags from the previous file are
            // kept unchanged.
            if (IsValidPatchFile)
            {
                StripLevel=stripLevel;
                BasePath=basePath;
                IsCommit=isCommit;
                IsExtendedDiff=isExtendedDiff;
                // Picks the default mode from what was detected. The ApplyMode setter also runs
                // RefreshOptions.
                if (IsCommit)
                    ApplyMode=PatchMode.ApplyAsCommit;
                else
                    ApplyMode=PatchMode.ApplyToWorkingCopy;
            }

            // The flag is cleared before the requery so that CanExecuteConfirm can become true.
            // RefreshOptions runs again because IsExtendedDiff may have changed even when
            // ApplyMode did not.
            PatchAnalysisInProgress=false;
            CommandManager.InvalidateRequerySuggested();
            RefreshOptions();
        }

        /// <summary>
        /// Runs on a worker thread. It reads Repo and the file system but sets no bound property,
        /// and passes everything back through its out parameters. The return value depends only on
        /// whether one of the three header shapes is present; an unconfirmed strip level still
        /// returns true.
        /// </summary>
        private bool AnalysePatchImpl(string patchText, out bool isCommit, out bool isExtendedDiff, out int stripLevel, out string basePath, out string msg)
        {
            basePath=string.Empty;
            isExtendedDiff=false;
            isCommit=false;
            stripLevel=0;

            StringBuilder report = new StringBuilder();

            // With Multiline, ^ matches at every line start. This looks for a "diff " line, and
            // the next two look for an "Index:" block with an "=" rule line and ---/+++ lines, and
            // for a unified "---" line followed at once by a "+++ " line.
            bool isBasicDiffFormatted = Regex.IsMatch(patchText, "^diff .*", RegexOptions.Multiline|RegexOptions.Compiled);
            bool isSvnDiffFormatted = Regex.IsMatch(patchText, "^Index:.*\\n=*\\n---.*\\n\\+\\+\\+ ", RegexOptions.Multiline|RegexOptions.Compiled);
            bool isPlainDiffFormatted = Regex.IsMatch(patchText, "^---.*\\n\\+\\+\\+ ", RegexOptions.Multiline|RegexOptions.Compiled);

            // First test is does it look similar to a plain diff.
            if (isBasicDiffFormatted|isSvnDiffFormatted|isPlainDiffFormatted)
            {
                // Test for commit-based patches.
                switch (Repo.RepoType)
                {
                    case RepoType.Mercurial:
                        // Mercurial counts the patch as a commit only when it has the export
                        // header line.
                        isCommit=Regex.IsMatch(patchText, "^# HG changeset patch", RegexOptions.Multiline|RegexOptions.Compiled);
                        if (isCommit)
                            report.AppendLine(Messages.PatchIsMercurialChangeset);
                        else
                            report.AppendLine(Messages.PatchIsBasicDiff);
                        break;
                    case RepoType.Git:
                        // A Git patch counts as a commit if it has a From:/Subject: pair of mail
                        // headers, a "From" line followed by a hex id, or a "commit" line followed
                        // by "Author:".
                        isCommit=Regex.IsMatch(patchText, "^From:.*\\nSubject:.*", RegexOptions.Multiline|RegexOptions.Compiled);
                        isCommit=isCommit||Regex.IsMatch(patchText, "^From\\s+[0-9a-fA-F]+", RegexOptions.Multiline|RegexOptions.Compiled);
                        if (!isCommit)
                        {
                            isCommit=Regex.IsMatch(patchText, "^commit .*\\nAuthor: .*", RegexOptions.Multiline|RegexOptions.Compiled);
                        }
                        if (isCommit)
                            report.AppendLine(Messages.PatchIsGitCommit);
                        else
                            report.AppendLine(Messages.PatchIsBasicDiff);
                        break;
                    // Repositories that are neither Mercurial nor Git never treat a patch as a
                    // commit.
                    default:
                        isCommit=false;
                        report.AppendLine(Messages.PatchIsBasicDiff);
                        break;
                }

                if (isBasicDiffFormatted)
                {
                    // Only checked when "diff " lines exist. For example, a line starting "new
                    // file mode" or "rename from" sets the flag.
                    isExtendedDiff=Regex.IsMatch(patchText, "^(copy from|copy to|rename from|rename to|old mode|new mode|deleted file mode|new file mode|similarity index|dissimilarity index|index)", RegexOptions.Multiline|RegexOptions.Compiled);
                    if (isExtendedDiff)
                        report.AppendLine(Messages.PatchIsExtendedDiff);
                }

                // Now try to guess the strip level.
                bool confirmedStrip = false;
                string testFile = null;
                stripLevel=0;
                // Basic diff header files have a super strong chance of being correct, so use those if possible
                if (isBasicDiffFormatted)
                {
                    // For example, "diff --git a/src/x.cs b/src/x.cs" captures "src/x.cs" in the
                    // last group and fixes stripLevel at 1 without looking at the disk. The
                    // optional "--git " group means this pattern always has three groups.
                    MatchCollection matches = Regex.Matches(patchText, "^diff (\\-\\-git )?a/(.+?) b/", RegexOptions.Multiline | RegexOptions.Compiled);
                    if (matches.Count>0 && matches[0].Groups.Count>1)
                    {
                        // Basic diff headers always refer to one file, and always use stripLevel 1
                        stripLevel=1;
                        confirmedStrip=true;
                        testFile=matches[0].Groups[matches[0].Groups.Count-1].Value;
                    }
                }
                // We didn't get a result from the first search, move on to the universal diff "---" header lines
                if (string.IsNullOrEmpty(testFile))
                {
                    // Fallback for patches with no usable diff line: takes the name after "--- ",
                    // drops an optional a or b and slash, and ends at a tab or newline. For
                    // example, "--- a/lib/util.c" followed by a tab gives "lib/util.c".
                    MatchCollection matches = Regex.Matches(patchText, "^(\\-\\-\\-) [ab]?[/]?(.+?)[\\t\\n]", RegexOptions.Multiline | RegexOptions.Compiled);
                    if (matches.Count>0 && matches[0].Groups.Count>1)
                    {
                        testFile=matches[0].Groups[matches[0].Groups.Count-1].Value;
                    }
                }
                Logger.LogDebug("Patch test file name: {0}", testFile);
                // The disk is probed only when the name did not come from a diff header, which had
                // already fixed the level.
                if (!string.IsNullOrEmpty(testFile) && !confirmedStrip)
                {
                    int level = 0;
                    // I've got a base filename to test against. Start fiddling with it.
                    string attempt=testFile;

                    // For example, testFile "proj/src/main.c": level 0 tries repo/proj/src/main.c;
                    // on a miss with no search hit, level becomes 1 and attempt becomes
                    // "src/main.c", which is tried next; another miss makes level 2 and ends the
                    // loop with nothing confirmed.
                    do
                    {
                        string thisAttempt=FileHelper.CombinePath(Repo.Path, attempt);
                        if (FileHelper.FileExists(thisAttempt))
                        {
                            confirmedStrip=true;
                            stripLevel=level;
                        }
                        else
                        {
                            string test = null;
                            try
                            {
                                // Uses the combined path as the search pattern. An
                                // ArgumentException or IOException is logged and counts as no
                                // match; other exceptions are not caught here.
                                IEnumerable<string> testFiles = System.IO.Directory.EnumerateFiles(Repo.Path, thisAttempt, System.IO.SearchOption.TopDirectoryOnly);
                                test = testFiles.FirstOrDefault();
                            }
                            catch (Exception e) when (e is ArgumentException || e is System.IO.IOException)
                            {
                                Logger.LogDebug("Patch test file search failed for {0}: {1}", attempt, e.Message);
                            }
                            if (string.IsNullOrEmpty(test)==false)
                            {
                                // On a hit, basePath becomes the folder of the first match, made
                                // relative to the repository root.
                                string basePathPotential = FileHelper.GetDirectoryName(test);
                                basePathPotential=WindowsOSHelper.GetRelativePath(Repo.Path, basePathPotential);

                                confirmedStrip=true;
                                stripLevel=level;
                                basePath=basePathPotential;
                            }
                            else
                            {
                                // this is a wild guess strategy - stripping off the first directory piece until we find something that works.
                                level++;
                                // Drops everything up to and including the first separator,
                                // whichever slash it is. A name with no separator is left as it
                                // is, and the loop condition then ends the loop.
                                int slow = attempt.IndexOfAny(new char[] { '\\', '/' });
                                if (slow!=-1)
                                    attempt=attempt.Substring(slow+1);
                            }
                        }
                    }
                    // The loop stops on a confirmed match, when no separator is left, or once
                    // level reaches 2, so at most two paths are probed.
                    while (confirmedStrip==false&&attempt.IndexOfAny(new char[] { '\\', '/' })!=-1&&level<2)
                        ;
                }

                if (confirmedStrip)
                {
                    report.AppendLine(Messages.PatchConfirmedStrip);
                }
                else
                {
                    report.AppendLine(string.Format(Messages.PatchCouldntFindStripForFile, testFile));
                }

                msg=report.ToString();

                // The patch is valid even without a confirmed strip level; the report then names
                // the test file that could not be found.
                return true;
            }
            else
            {
                report.AppendLine(Messages.PatchIsNotAPatch);
                msg=report.ToString();
                return false;
            }
        }

        private bool CanExecuteEditFile()
        {
            // Checks the disk again on each requery, so the command turns off if the file is
            // removed after it was chosen.
            return !string.IsNullOrEmpty(File)&&FileHelper.FileExists(File);
        }

        private void EditFile()
        {
            WindowsOSHelper.EditFile(File);
        }

        private bool CanExecuteConfirm()
        {
            // Apply is blocked while analysis is still running and after a failed analysis.
            return !string.IsNullOrEmpty(File)&&!PatchAnalysisInProgress&&IsValidPatchFile;
        }

        private void Confirm()
        {
            IRepoProcess process = null;

            // If using Hg without extended diff, use GNU Patch.
            if (Repo.RepoType==RepoType.Mercurial&&IsExtendedDiff==false&&ApplyMode!=PatchMode.ApplyAsCommit)
            {
                // Repo.Handler must implement IPatchSupport or these casts throw. Mercurial
                // working-copy patches with no extended headers go to GNU patch; every other case
                // goes to the handler's apply process, which receives ApplyMode.
                process=((IPatchSupport)Repo.Handler).GetGnuPatchProcess(Repo.Path, File, BasePath, StripLevel, DryRun, DiffOptions.None);
            }
            else
            {
                process=((IPatchSupport)Repo.Handler).GetApplyPatchProcess(Repo.Path, File, BasePath, StripLevel, ApplyMode, DryRun);
            }

            // Don't send repo update requests while dialog is processing
            Repo.SuppressUpdates=true;
            // Hands the process dialog both callbacks. SuppressUpdates stays true until
            // ApplyProcessCompleted resets it.
            var processDialog = ProcessDialogViewManager.GenerateViewModel(ApplyProcessCompleted, VetoCloseDecision);
            DialogContainer.PushDialog(processDialog);
            processDialog.BeginProcess(process, "Applying patch");
        }

        /// <summary>
        /// If there were rejected patches, but the dry-run option has been selected, then don't close; we need to show the user the results.
        /// If not dry-run AND there were rejected patches, display them and let the user close the dialog.
        /// </summary>
        private bool VetoCloseDecision(ProcessDialogViewModel mdl, out bool decision, out int returncode)
        {
            // reset rejections
            _rejectedFilesInLastPatch=null;
            // Rejections are parsed only for Git when the mode is not ApplyAsCommit; every other
            // case returns false with decision false and ReturnCodeOk.
            if (Repo.RepoType==RepoType.Git && ApplyMode!=PatchMode.ApplyAsCommit)
            {
                IRepoProcess process = mdl.LastProcess;
                string[] lines = process.ErrorOutput.ToArrayOfLines();
                List<string> rejects = new List<string>();
                const int Ignored = 21; // length of "error: patch failed: "
                foreach (string line in lines)
                {
                    // The search for the prefix uses the current culture.
                    int lineIndexOf = line.IndexOf("error: patch failed: ", System.StringComparison.CurrentCulture);
                    if (lineIndexOf!=-1)
                    {
                        // Example: "error: patch failed: src/a.c:12" moves the index past the
                        // prefix, finds the colon after "src/a.c", and records "src/a.c".
                        lineIndexOf=lineIndexOf+Ignored;
                        int colonPosn = line.IndexOf(':', lineIndexOf);
                        // If no colon follows, or it comes right after the prefix, the line is
                        // skipped, so no empty names are added.
                        if (colonPosn>lineIndexOf)
                        {
                            string fileName = line.Substring(lineIndexOf, colonPosn-lineIndexOf).Trim();
                            rejects.Add(fileName);
                        }
                    }
                }
                if (rejects.Count>0)
                {
                    // A dry run with rejections returns decision false and ReturnCodeCancel and
                    // does not store the list. A real run returns decision true and ReturnCodeOk
                    // and keeps the names for ApplyProcessCompleted.
                    if (DryRun)
                    {
                        decision=false;
                        returncode=ReturnCodeCancel;
                        return true;
                    }
                    else
                    {
                        decision=true;
                        returncode=ReturnCodeOk;
                        _rejectedFilesInLastPatch=rejects;
                        return true;
                    }
                }
            }

            decision=false;
            returncode=ReturnCodeOk;
            return false;
        }

        private void ApplyProcessCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            // Updates are turned back on and the process dialog is removed whatever the return
            // code is; any code other than OK leaves the apply dialog open.
            Repo.SuppressUpdates=false;
            DialogContainer.PopDialog();

            if (returnCode==ReturnCodeOk)
            {
                // A successful dry run only shows a notice and keeps the dialog open, so the same
                // patch can then be applied for real.
                if (DryRun)
                {
                    NotificationsManager.ShowNotificationDialog(Messages.PatchDryRunOkTitle, Messages.PatchDryRunOkMsg);
                }
                else
                {
                    // The dialog is finished first, and any rejected files from the Git parse are
                    // then listed in a separate notice.
                    Finish(returnCode);
                    if (_rejectedFilesInLastPatch!=null)
                    {
                        NotificationsManager.ShowNotificationDialog(Messages.ApplyPatchRejectionsTitle, Messages.ApplyPatchRejectionsMsg, DialogHelper.ListToStringForDialog(_rejectedFilesInLastPatch, 1000));
                    }
                }
            }
        }

        private void RefreshOptions()
        {
            // Dry run is off for commit mode, and for Mercurial patches that have extended
            // headers. For example, a plain Mercurial diff applied to the working copy allows it,
            // which is the GNU patch case in Confirm.
            CanDryRun=ApplyMode!=PatchMode.ApplyAsCommit&&(Repo.RepoType!=RepoType.Mercurial||IsExtendedDiff==false);
        }
    }
}
