/*
 * Supplies the Git notification exported as IDvcsFlagNotification and
 * ILargeFileSupportRequiresUpgradingNotification, displayed by SimpleGitNotificationView. The
 * importing constructor passes the base class a new Guid, the suppression setting name and the
 * details URI. The LFS upgrade header becomes Title and Description, and the detail text formatted
 * with GitVersionTwoConfiguration.DefaultFullVersion becomes Solution. The base class joins these
 * into Message. Dismiss sets the same setting that the base's DismissedForever reads.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Notifications;
using SourceTree.Localisation;
using SourceTree.ViewModel.Utils;
using Sourcetree.Dvcs.Git.UI.Wpf.View.Notifications;
using System.Threading.Tasks;

namespace Sourcetree.Dvcs.Git.UI.Wpf.ViewModel.Notifications
{
    /// <inheritdoc cref="ILargeFileSupportRequiresUpgradingNotification"/>
    [Export(typeof(IDvcsFlagNotification))]
    [Export(typeof(ILargeFileSupportRequiresUpgradingNotification))]
    [TypeConverter(typeof(ViewModelToViewConverter<GitLfsUpgradeRequiredNotificationViewModel, SimpleGitNotificationView>))]
    public class GitLfsUpgradeRequiredNotificationViewModel : AbstractSimpleGitNotificationViewModel, ILargeFileSupportRequiresUpgradingNotification
    {
        /// <summary>The name of the setting used to dismiss this notification.</summary>
        private static readonly string _suppressionSettingName = "GitLfsUpgradeRequiredNotificationDismissal";

        /// <summary>The Atlassian knowledge base article relating to this problem.</summary>
        private static readonly Uri _detailsUri =
            new Uri(
                "https://confluence.atlassian.com/display/SOURCETREEKB/Unbundle+Git-LFS+and+git-flow+dependencies+in+Sourcetree" );

        /// <summary>Initialize this <see cref="GitLfsUpgradeRequiredNotificationViewModel"/>.</summary>
        /// <param name="configurationManager">The application configuration manager.</param>
        /// <param name="notificationsManager">The notifications manager.</param>
        [ImportingConstructor]
        public GitLfsUpgradeRequiredNotificationViewModel ( 
            IConfigurationManager configurationManager,
            INotificationsManager notificationsManager )
            : base( 
                configurationManager, 
                notificationsManager, 
                Guid.NewGuid (),
                _suppressionSettingName, 
                _detailsUri,
                Messages.GitLfsUpgradeRequiredHeader,
                string.Format( Messages.GitLfsUpgradeRequiredDetail, GitVersionTwoConfiguration.DefaultFullVersion ) )
        {
        }

        /// <inheritdoc />
        public Task Dismiss ( bool forever = false )
        {
            // The forever argument is ignored, and every call writes true to the suppression
            // setting, with bool inferred from the literal. Any dismissal made through this method
            // is therefore permanent, whereas the base version writes the setting only when
            // forever is true.
            _configurationManager.SetSettingValue ( DismissForeverSettingName, true );
            // Settings are saved after the value is set, so the save holds the new flag.
            _configurationManager.SaveSettings();
            // Completes synchronously: it returns a finished Task<bool> holding false, typed as
            // Task, so awaiting it does not wait.
            return Task.FromResult( false );
        }

        /// <summary>Reports that this notification offers no separate permanent dismissal.</summary>
        public new bool CanDismissForever => false;
    }
}
