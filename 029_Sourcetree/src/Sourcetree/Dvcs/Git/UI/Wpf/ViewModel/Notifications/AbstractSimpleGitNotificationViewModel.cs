using System;
using System.Threading.Tasks;
using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.Utils;
using System.Reactive;
using ReactiveUI;
using SourceTree.Localisation;

namespace Sourcetree.Dvcs.Git.UI.Wpf.ViewModel.Notifications
{
    /// <summary>Abstract superclass for Git notifications.</summary>
    public abstract class AbstractSimpleGitNotificationViewModel : ReactiveObject, IDvcsFlagNotification
    {
        /// <summary>The application configuration manager.</summary>
        protected readonly IConfigurationManager _configurationManager;

        /// <summary>The notifications manager.</summary>
        protected readonly INotificationsManager _notificationsManager;

        /// <summary>Initialize this <see cref="AbstractSimpleGitNotificationViewModel"/>.</summary>
        /// <param name="configurationManager">The application configuration manager.</param>
        /// <param name="notificationsManager">The notifications manager.</param>
        /// <param name="guid">A guid identifying the notification.</param>
        /// <param name="dismissForeverSettingName">The name of the setting used to suppress the reminder.</param>
        /// <param name="detailsUri">The URI for a web page describing the problem.</param>
        /// <param name="description">Descriptive text.</param>
        /// <param name="solution">Recommended solution text.</param>
        protected AbstractSimpleGitNotificationViewModel ( 
            IConfigurationManager configurationManager,
            INotificationsManager notificationsManager,
            Guid guid,
            string dismissForeverSettingName, 
            Uri detailsUri,
            string description,
            string solution)
        {
            // Both managers are needed later, by Dismiss and by ViewDetails, so a missing one
            // fails here instead of when the notice is used.
            _configurationManager = configurationManager ??
                                    throw new ArgumentNullException ( nameof ( configurationManager ) );

            _notificationsManager = notificationsManager ??
                                    throw new ArgumentNullException ( nameof ( notificationsManager ) );

            // Uid comes straight from the caller, so two instances made with the same guid share
            // one identity.
            Uid = guid;
            DismissForeverSettingName = dismissForeverSettingName;
            Title = description;
            // For description "Header" and solution "Do X", Message is "Header." followed by a
            // newline and then "Do X".
            Message = string.Join ( "." + Environment.NewLine, description, solution );
            DetailsUri = detailsUri;
            Description = description;
            Solution = solution;
            // The command calls ViewDetails synchronously when invoked. It reads DetailsUri at
            // that moment, so a later change to DetailsUri is picked up.
            DetailsCommand = ReactiveCommand.Create( ViewDetails );
            DetailsCommandText = Messages.ClickHereForMoreDetails;
        }

        /// <summary>A command that can be invoked to view further details about the problem.</summary>
        public ReactiveCommand<Unit, Unit> DetailsCommand { get; }

        /// <summary>The URI containing further details about the problem.</summary>
        public Uri DetailsUri { get; protected set; }

        /// <summary>Called to view more details about the problem.</summary>
        private void ViewDetails ()
        {
            // This opens whatever DetailsUri holds when the command runs. The notifications
            // manager is passed along with it.
            WindowsOSHelper.OpenWebBrowser( DetailsUri, _notificationsManager );
        }

        /// <inheritdoc/>
        public Guid Uid { get; }

        /// <summary>The dismissal setting name.</summary>
        public string DismissForeverSettingName { get; }

        /// <inheritdoc/>
        public string Description { get; }

        /// <inheritdoc/>
        public string Dvcs => "git";

        /// <inheritdoc/>
        public event EventHandler DismissRequested;

        /// <inheritdoc/>
        public Task Dismiss(bool forever = false)
        {
            // A plain dismissal writes nothing to the settings, so DismissedForever keeps its
            // earlier value.
            if ( forever )
            {
                // The flag is set before the save so that it is included in what gets persisted.
                // DismissedForever reads this same setting, with false as the default.
                _configurationManager.SetSettingValue<bool> ( DismissForeverSettingName, true );
                _configurationManager.SaveSettings();
            }

            // Nothing here is asynchronous, so an already completed task is returned.
            return Task.FromResult( false );
        }

        /// <summary>All these notifications may be permanently dismissed.</summary>
        public bool CanDismissForever => true;

        /// <inheritdoc/>
        public bool DismissedForever =>
            _configurationManager.GetSettingValue<bool> ( DismissForeverSettingName, false );

        /// <summary>Title of the notification (required on Windows only).</summary>
        public string Title { get; }

        /// <summary>Notification message (required on Windows only).</summary>
        public string Message { get; }

        /// <inheritdoc/>
        public string Solution { get; }

        /// <summary>Command prompt text for the notification.</summary>
        public string DetailsCommandText { get; }
    }
}
