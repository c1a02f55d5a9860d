/*
 * Supplies a Git notification, exported through MEF as both IDvcsFlagNotification and
 * IFlowRequiresInstallationNotification and paired with SimpleGitNotificationView through
 * ViewModelToViewConverter. The importing constructor hands the base class a new Guid, the
 * suppression setting name and the details URI. The localized header becomes Title and
 * Description, and the detail text becomes Solution, with RepoHandlerGitOld.BundlesGitFlowVersion
 * and GitVersionTwoConfiguration.DefaultFullVersion formatted into it. The base class joins the
 * two into Message. Dismiss writes the same setting that the base's DismissedForever reads.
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
    /// <inheritdoc cref="IFlowRequiresInstallationNotification"/>
    [Export(typeof(IDvcsFlagNotification))]
    [Export(typeof(IFlowRequiresInstallationNotification))]
    [TypeConverter(typeof(ViewModelToViewConverter<GitFlowInstallationRequiredNotificationViewModel, SimpleGitNotificationView>))]
    public class GitFlowInstallationRequiredNotificationViewModel : AbstractSimpleGitNotificationViewModel, IFlowRequiresInstallationNotification
    {
        /// <summary>The name of the setting used to dismiss this notification.</summary>
        public static readonly string _suppressionSettingName = "GitFlowInstallationRequiredNotificationDismissal";

        /// <summary>The Atlassian knowledge base article relating to this problem.</summary>
        private static readonly Uri _detailsUri =
            new Uri(
                "https://confluence.atlassian.com/display/SOURCETREEKB/Unbundle+Git-LFS+and+git-flow+dependencies+in+Sourcetree" );

        /// <summary>Initialize this <see cref="GitFlowInstallationRequiredNotificationViewModel"/>.</summary>
        /// <param name="configurationManager">The application configuration manager.</param>
        /// <param name="notificationsManager">The notifications manager.</param>
        [ImportingConstructor]
        public GitFlowInstallationRequiredNotificationViewModel ( 
            IConfigurationManager configurationManager,
            INotificationsManager notificationsManager )
            : base( 
                configurationManager, 
                notificationsManager, 
                Guid.NewGuid (),
                _suppressionSettingName, 
                _detailsUri,
                Messages.GitFlowInstallationRequiredHeader,
                string.Format( Messages.GitFlowInstallationRequiredDetail, RepoHandlerGitOld.BundlesGitFlowVersion, GitVersionTwoConfiguration.DefaultFullVersion ) )
        {
        }

        /// <inheritdoc />
        public Task Dismiss ( bool forever = false )
        {
            // The forever argument is ignored here, and every call sets the suppression setting;
            // the type argument bool is inferred from the literal true. As a result, any dismissal
            // made through this method is permanent, whereas the base version writes only when
            // forever is true.
            _configurationManager.SetSettingValue ( DismissForeverSettingName, true );
            // The settings are saved after the flag is set, so the save includes the new value.
            _configurationManager.SaveSettings();
            // Returns an already completed task (a Task<bool> holding false, passed as a plain
            // Task), so a caller awaiting Dismiss continues at once; no asynchronous work is done.
            return Task.FromResult( false );
        }

        /// <summary>Reports that this notification offers no separate permanent dismissal.</summary>
        public new bool CanDismissForever => false;
    }
}
