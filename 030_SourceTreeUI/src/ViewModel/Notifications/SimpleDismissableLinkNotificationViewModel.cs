/*
 * Holds one notification's fixed id, text and link. The command opens DetailsUri in a browser
 * through the notifications manager, and Dismiss raises DismissRequested so that whoever displays
 * the notification can remove it.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Notifications
{
	/// <summary>
	/// Flag notification with a details link; dismissing it forever records its setting.
	/// </summary>
	public class SimpleDismissableLinkNotificationViewModel : ReactiveObject, IFlagNotification
	{
		public SimpleDismissableLinkNotificationViewModel(IConfigurationManager configurationManager, INotificationsManager notificationsManager,
			Guid uid, string dismissForeverSettingName, Uri detailsUri, string message, string title)
		{
			ConfigurationManager = configurationManager;
			Uid = uid;
			DismissForeverSettingName = dismissForeverSettingName;
			DetailsUri = detailsUri;
			Message = message;
			Title = title;
			// DetailsUri is read when the command runs, and its AbsoluteUri is what gets opened.
			OpenDetailsCommand = ReactiveCommand.Create(() => WindowsOSHelper.OpenWebBrowser(DetailsUri.AbsoluteUri, notificationsManager));
		}

		public IConfigurationManager ConfigurationManager { get; }

		public Uri DetailsUri { get; }

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenDetailsCommand { get; }

		public string Title { get; }

		public string Message { get; }

		public Guid Uid { get; }

		public bool CanDismissForever => true;

		public bool DismissedForever { get; private set; }

		public string DismissForeverSettingName { get; }

		public event EventHandler DismissRequested;

		public Task Dismiss(bool forever = false)
		{
			// A permanent dismissal sets the flag and writes true under the setting name before
			// the event is raised, so the choice is stored first.
			if (forever)
			{
				DismissedForever = true;
				ConfigurationManager.SetSettingValue(DismissForeverSettingName, true);
			}
			DismissRequested?.Invoke(this, EventArgs.Empty);
			// All the work is synchronous; the returned task is already complete.
			return Task.CompletedTask;
		}
	}
}
