/*
 * Shows an update-available flag notification: the title is a fixed localised message, and the
 * body is read from the injected update service each time it is requested. Each instance gets its
 * own new Guid when it is constructed.
 */
namespace SourceTree.ViewModel.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using Notifications;
    using Preferences;
    using ReactiveUI;
    using Utils;

    [TypeConverter(typeof(ViewModelToViewConverter<UpdateNotificationViewModel, View.Notifications.UpdateNotificationView>))]
    public class UpdateNotificationViewModel : ReactiveObject, IFlagNotification
    {
        private Guid _uid;

        public UpdateNotificationViewModel(IPreferencesUpdateService updateService)
        {
            // Null is rejected here because Message dereferences the service on every read.
            Require.ArgumentNotNull(() => updateService);

            this.UpdateService = updateService;

            _uid = Guid.NewGuid();
        }

        public string Title => Localisation.Messages.UpdateAvailable;

        /// <summary>
        /// Not cached, so a change to UpdateText shows on the next read.
        /// </summary>
        public string Message => UpdateService.UpdateText;

        public Guid UId => _uid;

        /// <summary>
        /// Always false, so this notification cannot be dismissed permanently.
        /// </summary>
        public bool CanDismissForever => false;

        public event EventHandler DismissRequested;

        public IPreferencesUpdateService UpdateService { get; }

        public void Dismiss(bool forever = false)
        {
        }
    }
}
