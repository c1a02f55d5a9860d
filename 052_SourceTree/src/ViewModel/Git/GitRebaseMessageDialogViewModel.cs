/*
 * Edits a commit message during a rebase. The constructor loads the text of the file at
 * commitEditPath as UTF-8, and the view binds to CommitMessage. OK writes the edited text back to
 * the same file and finishes with the OK code, while Cancel finishes without writing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using SourceTree.Accounts;
using SourceTree.ViewModel.Utils;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Diagnostics;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel.Git
{
  [TypeConverter(typeof(ViewModelToViewConverter<GitRebaseMessageDialogViewModel, SourceTree.View.Dialogs.GitRebaseMessageDialog>))]
  public class GitRebaseMessageDialogViewModel : AbstractContainerBuildingDialogViewModel
  {
    /// <summary>
    /// The same path is read in the constructor and overwritten on OK.
    /// </summary>
    private readonly string _commitEditPath;
    private ICommand _cancelCommand;
    private string _commitMessage;
    private string _dialogTitle;
    private ICommand _okCommand;

    public GitRebaseMessageDialogViewModel(
      Repository repo,
      Action<AbstractDialogViewModel, int> completionAction,
      string commitEditPath,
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
      : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
    {
      _commitEditPath = commitEditPath;

      // If the file cannot be read, CommitMessage stays null, so the dialog still opens, with an
      // empty message.
      try
      {
        CommitMessage = File.ReadAllText(_commitEditPath, Encoding.UTF8);
      }
      catch (Exception)
      {
        // carry on
      }
    }

    public ICommand OkCommand
    {
      get
      {
        // The command is created on first access and then reused.
        if (_okCommand == null)
          _okCommand = new RelayCommand(p => Confirm());
        return _okCommand;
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

    /// <summary>
    /// Nothing in this class sets the title, so it shows whatever the caller assigns.
    /// </summary>
    public string DialogTitle
    {
      get => _dialogTitle;
      set => SetProperty(ref _dialogTitle, value);
    }

    public string CommitMessage
    {
      get => _commitMessage;
      set => SetProperty(ref _commitMessage, value);
    }

    private void Cancel()
    {
      // The file keeps the text it had when it was loaded.
      Finish(ReturnCodeCancel);
    }

    private void Confirm()
    {
      try
      {
        // The message is written back as UTF-8, replacing the whole file.
        File.WriteAllText(_commitEditPath, CommitMessage, Encoding.UTF8);
      }
      catch (Exception)
      {
        MessageBox.Show("Oh noes :(");
      }

      // The dialog finishes with the OK code even when the write failed; the failure only shows a
      // message box first.
      Finish(ReturnCodeOk);
    }
  }
}
