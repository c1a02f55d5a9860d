/*
 * Supplies the Git notification exported as IDvcsFlagNotification and
 * IFlowRequiresUpgradingNotification, shown through SimpleGitNotificationView. The importing
 * constructor gives the base class a new Guid, this class's suppression setting name and the
 * details URI. The upgrade header serves as Title and Description, and the detail text formatted
 * with GitVersionTwoConfiguration.DefaultFullVersion serves as Solution. The base class joins
 * these into Message. Dismiss stores the setting that DismissedForever in the base class reads.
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
    /// <inheritdoc cref="IFlowRequiresUpgradingNotification"/>
    [Export(typeof(IDvcsFlagNotification))]
    [Export(typeof(IFlowRequiresUpgradingNotification))]
    [TypeConverter(typeof(ViewModelToViewConverter<GitFlowUpgradeRequiredNotificationViewModel, SimpleGitNotificationView>))]
    public class GitFlowUpgradeRequiredNotificationViewModel : AbstractSimpleGitNotificationViewModel, IFlowRequiresUpgradingNotification
    {
        /// <summary>The name of the setting used to dismiss this notification.</summary>
        private static readonly string _suppressionSettingName = "GitFlowUpgradeRequiredNotificationDismissal";

        /// <summary>The Atlassian knowledge base article relating to this problem.</summary>
        private static readonly Uri _detailsUri =
            new Uri(
                "https://confluence.atlassian.com/display/SOURCETREEKB/Unbundle+Git-LFS+and+git-flow+dependencies+in+Sourcetree" );

        /// <summary>Initialize this <see cref="GitFlowUpgradeRequiredNotificationViewModel"/>.</summary>
        /// <param name="configurationManager">The application configuration manager.</param>
        /// <param name="notificationsManager">The notifications manager.</param>
        [ImportingConstructor]
        public GitFlowUpgradeRequiredNotificationViewModel ( 
            IConfigurationManager configurationManager,
            INotificationsManager notificationsManager )
            : base( 
                configurationManager, 
                notificationsManager, 
                Guid.NewGuid (),
                _suppressionSettingName, 
                _detailsUri,
                Messages.GitFlowUpgradeRequiredHeader,
                string.Format( Messages.GitFlowUpgradeRequiredDetail, GitVersionTwoConfiguration.DefaultFullVersion ) )
        {
        }

        /// <inheritdoc />
        public Task Dismiss ( bool forever = false )
        {
            // The value of forever makes no difference: each call sets the suppression setting to
            // true (bool is inferred from the literal). Dismissing through this method is
            // therefore always permanent, while the base method writes the setting only for
            // forever true.
            _configurationManager.SetSettingValue ( DismissForeverSettingName, true );
            // The save comes after the write so that the stored settings carry the flag.
            _configurationManager.SaveSettings();
            // The returned task is already complete and holds false as a Task<bool> seen as Task,
            // so awaiting it never waits.
            return Task.FromResult( false );
        }

        /// <summary>Reports that this notification offers no separate permanent dismissal.</summary>
        public new bool CanDismissForever => false;
    }
}
