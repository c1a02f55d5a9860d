/*
 * Shows the files a named stash changes and drives a diff view for them. DisplayStash sets the
 * stash, starts loading its files in the background and points the diff view at the whole stash.
 * The view then reports selection changes through UpdateSelectedFilesList, which narrows the diff
 * to the selected files. Activate and Deactivate only gate Refresh, so a panel that is not active
 * still loads when DisplayStash is called. The diff process given to DisplayStash is kept and
 * passed to every later file load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.View.Repo;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The stash panel: the files a stash changes, and the diff of those selected.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<StashViewModel, StashViewPanel>))]
    public class StashViewModel : ReactiveObject, IStashViewModel
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(StashViewModel));
        private string _stashName;
        private IRepoProcess _diffProcess;
        private bool _isActive;
        private List<FileStatusRecord> _selectedFiles = new List<FileStatusRecord>();

        public StashViewModel(Repository repository, IDiffViewModel diffViewModel)
        {
            Repository = repository;
            DiffVM = diffViewModel;
        }

        public Repository Repository { get; }

        public IDiffViewModel DiffVM { get; }

        public IDiffViewModel SelectedDiffVM => DiffVM;

        public ObservableCollection<FileStatusRecord> Files { get; } = new ObservableCollection<FileStatusRecord>();

        public string StashName
        {
            get => _stashName;
            private set => this.RaiseAndSetIfChanged(ref _stashName, value);
        }

        public void Activate()
        {
            _isActive = true;
            Refresh(false);
        }

        public void Deactivate() => _isActive = false;

        public void Refresh(bool clearContents)
        {
            if (clearContents)
                Files.Clear();
            // Nothing loads without a stash name; clearContents empties the list even when no
            // reload follows.
            if (_isActive && !string.IsNullOrEmpty(StashName))
                _ = LoadFiles();
        }

        public void DisplayStash(string stashName) => DisplayStash(stashName, null);

        public void DisplayStash(string name, IRepoProcess diffProcess)
        {
            StashName = name;
            _diffProcess = diffProcess;
            _ = LoadFiles();
            // A given diff process is handed on to the diff view; otherwise the diff view is asked
            // for the whole stash by name alone.
            if (diffProcess != null)
                DiffVM?.RefreshDiffForStashContent(name, diffProcess);
            else
                DiffVM?.RefreshDiffForStashContent(name);
        }

        /// <summary>
        /// Called by the view after the selection changed; the diff follows the selected files.
        /// </summary>
        public void UpdateSelectedFilesList()
        {
            // The selection snapshot is taken before the name check, so it stays current even when
            // no stash is shown.
            _selectedFiles = Files.Where(f => f.IsSelected).ToList();
            if (string.IsNullOrEmpty(StashName))
                return;
            // An empty selection shows the whole stash's diff rather than an empty one.
            if (_selectedFiles.Count == 0)
                DiffVM?.RefreshDiffForStashContent(StashName);
            else
                DiffVM?.RefreshDiffForStashContent(StashName, Repository.Handler.GetStashFileDiffProcess(Repository.Path, StashName, _selectedFiles.Select(f => f.Filepath).ToList()));
        }

        public void ExternalDiff()
        {
            foreach (var file in _selectedFiles)
                Repository.Handler.GetStashExternalDiffProcess(Repository.Path, file.Filepath, StashName)?.Launch();
        }

        /// <summary>
        /// recursive is not used; the result is a new list of the selected paths.
        /// </summary>
        public IEnumerable<string> SelectedFiles(bool recursive) => _selectedFiles.Select(f => f.Filepath).ToList();

        public IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive) => _selectedFiles;

        public IList<FileStatusRecord> SelectedFileItemList() => _selectedFiles.ToList();

        private async Task LoadFiles()
        {
            // The name is captured so a result that arrives after another stash was chosen is
            // thrown away: load stash A, call DisplayStash for B before A finishes, and A's result
            // fails the check below while B's load fills the list.
            var name = StashName;
            try
            {
                var files = await Task.Run(() => Repository.Handler.GetStashFileChanges(Repository.Path, name, _diffProcess)?.ToList() ?? new List<FileStatusRecord>());
                if (name != StashName)
                    return;
                Files.Clear();
                foreach (var f in files)
                    Files.Add(f);
                // The old selection refers to records no longer listed, so it is cleared; the diff
                // view is not refreshed here.
                _selectedFiles.Clear();
            }
            catch (Exception ex)
            {
                // On failure the file list stays as it was before the load.
                Logger.LogError(ex, "Unable to list the stash's files");
            }
        }
    }
}
