/*
 * Opens the preferences window. The MEF importing constructor takes the managers the preferences
 * view model needs, checks most of them for null and keeps them as properties. OpenPreference then
 * builds a new PreferencesWindowViewModel from them for the requested tab. It puts the view model
 * in a PreferencesWindow owned by the calling window and hands the window to
 * DialogFactoryAbstract.ShowDialog.
 */
using System;
using System.Interfaces;
using System.ComponentModel.Composition;
using System.Preferences;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using SourceTree.Accounts;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Dvcss;
using SourceTree.Scheduler;
using SourceTree.Web;
using System.Windows;
using SourceTree.Instances;
using SourceTree.Interfaces.DiffMergeTools;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Preferences;
using SourceTree.Repositories;
using SourceTree.Security;
using SourceTree.View.Preferences;
using SourceTree.ViewModel;
using SourceTree.Api.Host;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Logging;

namespace SourceTree.Preferences
{
	/// <summary>
	/// Exported through MEF as the IPreferencesManager implementation, so the container supplies
	/// every constructor argument.
	/// </summary>
	[Export(typeof(IPreferencesManager))]
	public class DefaultPreferencesManager : IPreferencesManager
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DefaultPreferencesManager));
		/// <summary>
		/// Kept only to pass on to the view model and not exposed as a property.
		/// </summary>
		private readonly IDiffMergeToolsManager _diffMergeToolsManager;

		#region IPreferencesManager Properties

		public IAccountManager AccountManager { get; private set; }
		public ICustomActionsManager CustomActionsManager { get; private set; }
		public IRepositoryManager RepositoryManager { get; private set; }
		public IDispatcher SourceTreeDispatcher { get; private set; }
		public IHostManager HostManager { get; }
		public IInteractionsManager InteractionsManager { get; }
		public IHostUiManager HostUiManager { get; }
		public IAuthenticationUIManager AuthenticationUiManager { get; }
		public IWebManager WebManager { get; }
		public INotificationsManager NotificationsManager { get; }
		public IApplicationManager ApplicationManager { get; }
		public IDvcsManager DvcsManager { get; }
		public ISshKeyManager SshKeyManager { get; }
		public IConfigurationManager ConfigurationManager { get; }
		public ISecretManager SecretManager { get; }
		public IPreferencesUpdateService PreferencesUpdateService { get; }
		#endregion

		#region Constructor

		/// <summary>
		/// AllowDefault lets composition pass null for preferencesUpdateService when no export
		/// exists, and the secret manager is chosen by the contract name
		/// "windowscredentialmanager".
		/// </summary>
		[ImportingConstructor]
		public DefaultPreferencesManager(IAccountManager accountManager, ICustomActionsManager customActionsManager, IRepositoryManager repositoryManager, IDispatcher sourceTreeDispatcher, IHostManager hostManager, IInteractionsManager interactionsManager, IHostUiManager hostUiManager, IAuthenticationUIManager authenticationUiManager, IWebManager webManager, INotificationsManager notificationsManager, IApplicationManager applicationManager, IDvcsManager dvcsManager, ISshKeyManager sshKeyManager, IConfigurationManager configurationManager, IDiffMergeToolsManager diffMergeToolsManager, [Import(AllowDefault = true)]IPreferencesUpdateService preferencesUpdateService, [Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager)
		{
			// This field and PreferencesUpdateService are stored without a Require check, unlike
			// every other dependency.
			this._diffMergeToolsManager = diffMergeToolsManager;
			Require.ArgumentNotNull(() => accountManager);
			AccountManager = accountManager;
			Require.ArgumentNotNull(() => customActionsManager);
			CustomActionsManager = customActionsManager;
			Require.ArgumentNotNull(() => repositoryManager);
			RepositoryManager = repositoryManager;
			Require.ArgumentNotNull(() => sourceTreeDispatcher);
			SourceTreeDispatcher = sourceTreeDispatcher;
			Require.ArgumentNotNull(() => hostManager);
			HostManager = hostManager;
			Require.ArgumentNotNull(() => interactionsManager);
			InteractionsManager = interactionsManager;
			Require.ArgumentNotNull(() => hostUiManager);
			HostUiManager = hostUiManager;
			Require.ArgumentNotNull(() => authenticationUiManager);
			AuthenticationUiManager = authenticationUiManager;
			Require.ArgumentNotNull(() => webManager);
			WebManager = webManager;
			Require.ArgumentNotNull(() => notificationsManager);
			NotificationsManager = notificationsManager;
			Require.ArgumentNotNull(() => applicationManager);
			ApplicationManager = applicationManager;
			Require.ArgumentNotNull(() => dvcsManager);
			DvcsManager = dvcsManager;
			Require.ArgumentNotNull(() => sshKeyManager);
			SshKeyManager = sshKeyManager;
			Require.ArgumentNotNull(() => configurationManager);
			ConfigurationManager = configurationManager;
			Require.ArgumentNotNull(() => secretManager);
			SecretManager = secretManager;
			// Can be null, and is passed to the view model unchanged.
			PreferencesUpdateService = preferencesUpdateService;
		}

		#endregion

		public void OpenPreference<T>(T owner, int tabIndex)
		{
			// Only a Window can own the dialog; any other owner, including null, is logged and
			// nothing is shown.
			Window parent = owner as Window;
			if (parent == null)
			{
				Logger.LogDebug("Unable to open preferences UI");
				return;
			}

// A new view model is built for each call; tabIndex goes in as its last argument.
var vm = new PreferencesWindowViewModel(
	InteractionsManager, WebManager, 
	CustomActionsManager, ConfigurationManager, SourceTreeDispatcher, 
	RepositoryManager, ApplicationManager, DvcsManager, SshKeyManager, 
	NotificationsManager, 
	HostManager, HostUiManager, AuthenticationUiManager,
	AccountManager, SecretManager, PreferencesUpdateService,
	_diffMergeToolsManager,
	tabIndex);
			// Setting Owner ties the dialog to the calling window, in the usual WPF owned-window
			// way.
			var dialog = new PreferencesWindow()
			{
				DataContext = vm,
				Owner = parent
			};
			
			DialogFactoryAbstract.ShowDialog(dialog);
		}

		#region IPreferencesManager Implementation

		/// <summary>
		/// The interface method always opens at tab index 0.
		/// </summary>
		void IPreferencesManager.OpenPreferences<T>(T owner) => OpenPreference(owner, 0);

		#endregion
		
	}
}
