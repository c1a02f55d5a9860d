/*
 * Base view model for a version control tool's preferences page. It stores five required services
 * and exposes path text, version text and a busy flag, each of which raises a change notification
 * through SetProperty. It also exposes four command slots that derived classes fill in. BusyAction
 * brackets synchronous work by setting IsBusy to true before the work and back to false after it.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Preferences
{
	public abstract class PreferencesDvcsAbstractViewModel : Notifier
	{
		private string dvcsPathText;
		private string dvcsVersionText;
		private bool isBusy;

		public IApplicationManager ApplicationManager { get; private set; }
		public IConfigurationManager ConfigurationManager { get; private set; }
		public IDispatcher Dispatcher { get; private set; }
		public IDvcsManager DvcsManager { get; private set; }
		public INotificationsManager NotificationsManager { get; }

		public PreferencesDvcsAbstractViewModel(IApplicationManager applicationManager, IConfigurationManager configurationManager, IDispatcher dispatcher, IDvcsManager dvcsManager, INotificationsManager notificationsManager)
		{
			// Each service is checked before it is stored, so every getter returns the value
			// passed in here.
			Require.ArgumentNotNull(() => applicationManager);
			this.ApplicationManager = applicationManager;

			Require.ArgumentNotNull(() => configurationManager);
			this.ConfigurationManager = configurationManager;

			Require.ArgumentNotNull(() => dispatcher);
			this.Dispatcher = dispatcher;

			Require.ArgumentNotNull(() => dvcsManager);
			this.DvcsManager = dvcsManager;

			Require.ArgumentNotNull(() => notificationsManager);
			this.NotificationsManager = notificationsManager;
		}

		/// <summary>
		/// These command setters are protected and this constructor never assigns them, so each
		/// command stays null until a derived class sets it.
		/// </summary>
		public ICommand ClearCachedSystemDvcsPathCommand { get; protected set; }
		public ICommand DownloadEmbeddedDvcsCommand { get; protected set; }

		public string DvcsPathText
		{
			get { return dvcsPathText; }
			// The name string must match the property name exactly, or bindings to DvcsPathText
			// will not see the change.
			protected set { base.SetProperty(ref dvcsPathText, value, "DvcsPathText"); }
		}

		public string DvcsVersionText
		{
			get { return dvcsVersionText; }
			protected set { base.SetProperty(ref dvcsVersionText, value, "DvcsVersionText"); }
		}

		public bool IsBusy
		{
			get { return this.isBusy; }
			protected set { base.SetProperty(ref isBusy, value, "IsBusy"); }
		}

		public ICommand UseEmbeddedDvcsCommand { get; protected set; }
		public ICommand UseSystemDvcsCommand { get; protected set; }

		/// <summary>
		/// Runs func synchronously on the calling thread and returns an already-completed task, so
		/// awaiting it never yields. If func throws, the exception propagates straight out, IsBusy
		/// is cleared and no task is returned.
		/// </summary>
		protected Task BusyAction(Action func)
		{
			this.IsBusy = true;
			try
			{
				// The task's result is set only after func returns, so the returned task is
				// already complete when the caller gets it.
				var taskCompletionSource = new TaskCompletionSource<bool>();
				func();
				taskCompletionSource.SetResult(true);
				return taskCompletionSource.Task;
			}
			finally
			{
				this.IsBusy = false;
			}
		}
	}
}
