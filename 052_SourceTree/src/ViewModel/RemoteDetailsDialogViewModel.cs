/*
 * Holds the name and URL of one remote while the user edits them, and reports OK or Cancel through
 * the completion action handed to the base class. A null name marks the remote as new, and OK is
 * allowed only while both fields contain more than whitespace.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// A remote's name and URL: a new remote (no name given) takes both, an existing one a new URL.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<RemoteDetailsDialogViewModel, RemoteDetailsDialog>))]
    public class RemoteDetailsDialogViewModel : AbstractDialogViewModel
    {
        private string _remoteName;
        private string _remoteUrl;

        public RemoteDetailsDialogViewModel(string remoteName, string remoteUrl, Action<AbstractDialogViewModel, int> completionAction) : base(completionAction)
        {
            // IsNew is fixed here from the argument: an empty string, unlike null, counts as an
            // existing remote.
            IsNew = remoteName == null;
            RemoteName = remoteName;
            RemoteUrl = remoteUrl;
            // The can-execute test reads the current property values each time it is asked, so
            // clearing either field disables OK again.
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => !string.IsNullOrWhiteSpace(RemoteName) && !string.IsNullOrWhiteSpace(RemoteUrl));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public bool IsNew { get; }

        public string RemoteName
        {
            get => _remoteName;
            set => SetProperty(ref _remoteName, value);
        }

        public string RemoteUrl
        {
            get => _remoteUrl;
            set => SetProperty(ref _remoteUrl, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }
    }
}
