using System;
using System.Windows.Input;
using SourceTree.Localisation;
using SourceTree.Notifications;
using SourceTree.Utils;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel
{
    public class AboutWindowViewModel : Notifier
    {
        #region Notifications Manager

        /// <summary>
        /// Required at construction and reused by OpenLink when the browser is opened.
        /// </summary>
        public INotificationsManager NotificationsManager { get; }

        #endregion

        #region VersionText Property

        private string _versionText;

        public string VersionText
        {
            get => _versionText; 
            set => SetProperty(ref _versionText, value);
        }

        #endregion

        #region CopyrightText Property

        private string _copyrightText;

        public string CopyrightText
        {
            get => _copyrightText;
            set => SetProperty(ref _copyrightText, value);
        }

        #endregion

        #region DialogResult Property

        private bool? _dialogResult;

        public bool? DialogResult
        {
            get => _dialogResult;
            set => SetProperty(ref _dialogResult, value);
        }

        #endregion

        #region LinkCommand Property

        private ICommand _linkCommand;

        public ICommand LinkCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                if (_linkCommand == null)
                    _linkCommand = new RelayCommand(OpenLink);

                return _linkCommand;
            }
        }

        #endregion

        public AboutWindowViewModel(INotificationsManager notificationsManager)
        {
            NotificationsManager = notificationsManager ?? throw new ArgumentNullException(nameof(notificationsManager));

            CopyrightText = string.Format(Labels.Copyright, DateTime.Now.Year);
            VersionText = string.Format(Labels.Version, "3.4.33");
        }

        private void OpenLink(object obj)
        {
            // A parameter that is not a Uri, null included, is ignored without error.
            if (obj is Uri linkUrl)
            {
                WindowsOSHelper.OpenWebBrowser(linkUrl, NotificationsManager);
            }
        }
    }
}
