/*
 * Wraps the update service as a flag notification whose title is a fixed message and whose body
 * reads the service's live UpdateText. It offers no permanent dismissal, and Dismiss finishes at
 * once without doing anything.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree;
using SourceTree.Notifications;
using SourceTree.Localisation;
using SourceTree.Preferences;
using SourceTree.ViewModel.Utils;
using Sourcetree.Installer.Squirrel.UI.View.Notifications;

namespace Sourcetree.Installer.Squirrel.UI.ViewModel.Notifications
{
    [TypeConverter(typeof(ViewModelToViewConverter<UpdateNotificationViewModel, UpdateNotificationView>))]
    public class UpdateNotificationViewModel : ReactiveObject, IFlagNotification
    {
        /// <summary>
        /// The same fixed id is used by every instance.
        /// </summary>
        public Guid Uid { get; } = new Guid("EDA82885-55BC-43EE-8053-27746075CBBA");

        public event EventHandler DismissRequested;

        public string DismissForeverSettingName { get; }

        public string Title => Messages.UpdateAvailable;

        public string Message => UpdateService.UpdateText;

        public bool CanDismissForever => false;

        public bool DismissedForever => false;

        public IPreferencesUpdateService UpdateService { get; }

        public UpdateNotificationViewModel(IPreferencesUpdateService updateService)
        {
            // Fails at once on a null service, because Message reads from it on every access.
            Require.ArgumentNotNull(() => updateService);

            UpdateService = updateService;
        }

        public Task Dismiss(bool forever = false)
        {
            return Task.FromResult(false);
        }
    }
}
