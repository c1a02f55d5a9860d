/*
 * Shows the first-launch wizard through IWizardManager, records that onboarding has happened, and
 * later decides whether to show the getting-started notification. Run sets Ran, opens the wizard,
 * then clears the FirstLaunch and FirstLaunchSinceHgAdded settings. Completed reads those same
 * settings, plus the EULA agreement and the account list, to report whether onboarding is
 * finished. TriggerPostRegistrationNotifications queues a notification whose show condition
 * depends on Ran, so it only fires in a session where Run was called.
 */
using System;
using SourceTree.Accounts;
using SourceTree.Api.Host.Identity.Model;
using SourceTree.Configuration;
using System.ComponentModel.Composition;
using Microsoft.Extensions.Logging;
using SourceTree.Licence;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Onboarding;
using SourceTree.ViewModel.Notifications;

namespace SourceTree.UI
{
	[Export(typeof(IOnboardingManager))]
	[Export("WelcomeWizard", typeof(IOnboardingManager))]
	public class OnboardingManager : IOnboardingManager
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(OnboardingManager));

		private DateTime _wizardElapsedTimeStart;

		[ImportingConstructor]
		public OnboardingManager(IConfigurationManager configurationManager, IAccountManager accountManager,
			ILicenceManager licenceManager, IWizardManager wizardManager, INotificationsManager notificationsManager)
		{
			if (configurationManager == null)
				throw new ArgumentNullException("configurationManager");
			if (accountManager == null)
				throw new ArgumentNullException("accountManager");
			if (licenceManager == null)
				throw new ArgumentNullException("licenceManager");
			if (wizardManager == null)
				throw new ArgumentNullException("wizardManager");
			if (notificationsManager == null)
				throw new ArgumentNullException("notificationsManager");

			ConfigurationManager = configurationManager;
			AccountManager = accountManager;
			LicenceManager = licenceManager;
			WizardManager = wizardManager;
			NotificationsManager = notificationsManager;
			Ran = false;
		}

		public bool Run()
		{
			// Set before the wizard opens, so it stays true even if the wizard throws; the
			// notification condition in TriggerGettingStartedNotification reads it.
			Ran = true;

			var flag = false;
			try
			{
				bool? result = WizardManager.Run();

				// Reached whenever WizardManager.Run returns, whatever its result (true, false or
				// null), so cancelling the wizard still clears both first-launch flags; an
				// exception skips these writes.
				ConfigurationManager.SetSettingValue("FirstLaunch", false);
				ConfigurationManager.SetSettingValue("FirstLaunchSinceHgAdded", false);
				// A null dialog result counts as false.
				flag = result ?? false;
			}
			catch (Exception)
			{
				throw;
			}
			return flag;
		}

		public bool Ran { get; private set; }

		/// <summary>
		/// Created once per process, so every getting-started notification pushed from this class
		/// shares one id.
		/// </summary>
		private static Guid _gettingStartedGuid = Guid.NewGuid();
		private static int _gettingStartedDelaySpanMin = 60000;
		private static int _gettingStartedDelaySpanMax = 300000;
		private static Uri _gettingStartedDetailsUri = new Uri("https://confluence.atlassian.com/get-started-with-sourcetree");
		private static string _gettingStartedNotificationShownSettingName = "NotificationGettingStartedShown";

		public IConfigurationManager ConfigurationManager { get; }
		public IAccountManager AccountManager { get; }
		public ILicenceManager LicenceManager { get; }
		public INotificationsManager NotificationsManager { get; }
		public IWizardManager WizardManager { get; }

		private bool HasValidIdentityAccount()
		{
			return AccountManager.HasAccountOfType<IIdentityAccount>();
		}

		/// <summary>
		/// True only when both first-launch flags are false (missing counts as false), AgreedToEULA
		/// is true, the stored EULA version equals LicenceManager.EulaVersion and an identity
		/// account exists; for example, after Run clears the flags but with no identity account, it
		/// is still false.
		/// </summary>
		public bool Completed
			=>
				ConfigurationManager.GetSettingValue("FirstLaunch", false) == false
				&& ConfigurationManager.GetSettingValue("FirstLaunchSinceHgAdded", false) == false
				&& ConfigurationManager.GetSettingValue("AgreedToEULA", false)
				&& ConfigurationManager.GetSettingValue("AgreedToEULAVersion", 20151231).Equals(LicenceManager.EulaVersion)
				&& HasValidIdentityAccount()
			;

		public void TriggerPostRegistrationNotifications()
		{
			TriggerGettingStartedNotification();
		}

		private void TriggerGettingStartedNotification()
		{
			// The condition needs the shown setting to be unset or false and Ran to be true; the
			// result callback stores the outcome in that same setting, so once true is written the
			// notification is not pushed again.
			NotificationsManager.PushFlagNotificationConditional(
				new SimpleDismissableLinkNotificationViewModel(ConfigurationManager, NotificationsManager,
					_gettingStartedGuid,
					_gettingStartedNotificationShownSettingName, _gettingStartedDetailsUri,
					Localisation.Messages.NotificationGettingStartedMessage,
					Localisation.Messages.NotificationGettingStartedTitle),
				() => !ConfigurationManager.GetSettingValue("NotificationGettingStartedShown", false) && Ran,
				result => ConfigurationManager.SetSettingValue("NotificationGettingStartedShown", result),
				GetRandomDelay(_gettingStartedDelaySpanMax, _gettingStartedDelaySpanMin));
		}

		/// <summary>
		/// Arguments are max first, then min; Random.Next excludes max, so the call above yields a
		/// value from 60000 to 299999.
		/// </summary>
		private static int GetRandomDelay(int max, int min = 1000)
		{
			var random = new Random();
			return random.Next(min, max);
		}
	}
}
