/*
 * Supplies the Git notification exported as IDvcsFlagNotification and
 * ILargeFileSupportRequiresInstallationNotification, and bound to SimpleGitNotificationView
 * through ViewModelToViewConverter. The importing constructor passes the base class a Guid, this
 * class's suppression setting name and the details URI. The localized LFS installation header
 * becomes Title and Description. Solution holds the detail text, into which
 * RepoHandlerGitOld.BundlesGitLfsVersion and GitVersionTwoConfiguration.DefaultFullVersion are
 * formatted. Dismiss writes the setting that the base's DismissedForever reads back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repo;
using SourceTree.Localisation;
using SourceTree.ViewModel.Utils;
using Sourcetree.Dvcs.Git.UI.Wpf.View.Notifications;
using System.Threading.Tasks;

namespace Sourcetree.Dvcs.Git.UI.Wpf.ViewModel.Notifications
{
    /// <inheritdoc cref="ILargeFileSupportRequiresInstallationNotification"/>
    [Export(typeof(IDvcsFlagNotification))]
    [Export(typeof(ILargeFileSupportRequiresInstallationNotification))]
    [TypeConverter(typeof(ViewModelToViewConverter<GitLfsInstallationRequiredNotificationViewModel, SimpleGitNotificationView>))]
    public class GitLfsInstallationRequiredNotificationViewModel : AbstractSimpleGitNotificationViewModel, ILargeFileSupportRequiresInstallationNotification
    {
        /// <summary>The name of the setting used to dismiss this notification.</summary>
        private static readonly string _suppressionSettingName = "GitLfsInstallationRequiredNotificationDismissal";

        /// <summary>The Atlassian knowledge base article relating to this problem.</summary>
        private static readonly Uri _detailsUri =
            new Uri(
                "https://confluence.atlassian.com/display/SOURCETREEKB/Unbundle+Git-LFS+and+git-flow+dependencies+in+Sourcetree" );

        /// <summary>Initialize this <see cref="GitLfsInstallationRequiredNotificationViewModel"/>.</summary>
        /// <param name="configurationManager">The application configuration manager.</param>
        /// <param name="notificationsManager">The notifications manager.</param>
        [ImportingConstructor]
        public GitLfsInstallationRequiredNotificationViewModel ( 
            IConfigurationManager configurationManager,
            INotificationsManager notificationsManager )
            : base( 
                configurationManager, 
                notificationsManager, 
                default ( Guid ),
                _suppressionSettingName, 
                _detailsUri,
                Messages.GitLfsInstallationRequiredHeader,
                String.Format ( Messages.GitLfsInstallationRequiredDetail, RepoHandlerGitOld.BundlesGitLfsVersion, GitVersionTwoConfiguration.DefaultFullVersion ) )
        {
        }

        /// <inheritdoc />
        public Task Dismiss ( bool forever = false )
        {
            // The forever argument is not consulted, so each call sets the suppression setting to
            // true, with the type argument bool inferred. Every dismissal through this method is
            // thus permanent, while the base method writes the setting only when forever is true.
            _configurationManager.SetSettingValue ( DismissForeverSettingName, true );
            // Saving follows the write, so the saved settings include the flag just set.
            _configurationManager.SaveSettings();
            // Hands back a task that is already finished (a Task<bool> of false, typed as Task),
            // so a caller's await resumes immediately.
            return Task.FromResult( false );
        }

        /// <summary>Reports that this notification offers no separate permanent dismissal.</summary>
        public new bool CanDismissForever => false;
    }
}
