/*
 * Builds one child view model per preferences page it handles and holds the diff and merge tool
 * choices along with a working list of custom actions. That list holds clones of the manager's
 * actions, and the edit dialog works on a further clone. Nothing reaches the manager until OK
 * saves the whole list, followed by the chosen diff and merge tools and the configuration
 * settings. Commands for editing and removing act on SelectedCustomAction, and an edit only lands
 * in the list when its dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Dvcss;
using SourceTree.Interfaces.DiffMergeTools;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Preferences;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.Preferences;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Preferences;
using SourceTree.Web;
using System.Interfaces;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The preferences window: one page per tab (tabIndex picks the open one); custom actions are edited on a copy
    /// and saved through the custom actions manager by OK.
    /// </summary>
    public class PreferencesWindowViewModel : Notifier
    {
        /// <summary>
        /// Bound to the open tab; it starts at the constructor's tabIndex.
        /// </summary>
        private int _selectedTabIndex;
        private CustomAction _selectedCustomAction;
        private IDiffMergeTool _diffTool;
        private IDiffMergeTool _mergeTool;

        public PreferencesWindowViewModel(IInteractionsManager interactionsManager, IWebManager webManager, ICustomActionsManager customActionsManager,
            IConfigurationManager configurationManager, IDispatcher dispatcher, IRepositoryManager repositoryManager, IApplicationManager applicationManager,
            IDvcsManager dvcsManager, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager, IHostManager hostManager,
            IHostUiManager hostUiManager, IAuthenticationUIManager authenticationUiManager, IAccountManager accountManager, ISecretManager secretManager,
            IPreferencesUpdateService preferencesUpdateService, IDiffMergeToolsManager diffMergeToolsManager, int tabIndex)
        {
            CustomActionsManager = customActionsManager;
            NotificationsManager = notificationsManager;
            DiffMergeToolsManager = diffMergeToolsManager;
            PreferencesUpdatesViewModel = preferencesUpdateService;
            AuthenticationViewModel = new PreferencesAuthenticationViewModel(accountManager, notificationsManager, webManager, dispatcher,
                interactionsManager, hostManager, hostUiManager, authenticationUiManager, secretManager, configurationManager);
            // Git and Mercurial get separate instances of one class, told apart by repo type and
            // by the name of the setting that stores the system path.
            GitViewModel = new PreferencesDvcsViewModel(applicationManager, configurationManager, dispatcher, dvcsManager, notificationsManager, RepoType.Git, "GitSystemPath");
            HgViewModel = new PreferencesDvcsViewModel(applicationManager, configurationManager, dispatcher, dvcsManager, notificationsManager, RepoType.Mercurial, "HgSystemPath");
            // Start from the manager's current choices; changes stay in this object until OK saves
            // them.
            DiffTool = diffMergeToolsManager.DiffTool;
            MergeTool = diffMergeToolsManager.MergeTool;
            // Clones, so edits made in this window leave the manager's own actions as they were
            // until OK saves this list.
            CustomActions = new ObservableCollection<CustomAction>(customActionsManager.CustomActions.Select(a => (CustomAction)a.Clone()));
            SelectedTabIndex = tabIndex;

            AddCustomActionCommand = new RelayCommand(p => EditCustomAction(new CustomAction(), true));
            // Edit and remove are both disabled while no action is selected.
            EditCustomActionCommand = new RelayCommand(p => EditCustomAction(SelectedCustomAction, false), p => SelectedCustomAction != null);
            RemoveCustomActionCommand = new RelayCommand(p => CustomActions.Remove(SelectedCustomAction), p => SelectedCustomAction != null);
            OkCommand = new RelayCommand(p =>
            {
                // Saves in this order: custom actions, then diff and merge tools, then
                // configuration settings. The command sets nothing on this object, so closing the
                // window is not done here.
                customActionsManager.SaveCustomActions(CustomActions.ToList());
                diffMergeToolsManager.SaveConfig(DiffTool, MergeTool);
                configurationManager.SaveSettings();
            });
        }

        public ICustomActionsManager CustomActionsManager { get; }

        public INotificationsManager NotificationsManager { get; }

        public IDiffMergeToolsManager DiffMergeToolsManager { get; }

        public IPreferencesUpdateService PreferencesUpdatesViewModel { get; }

        public PreferencesAuthenticationViewModel AuthenticationViewModel { get; }

        public PreferencesDvcsViewModel GitViewModel { get; }

        public PreferencesDvcsViewModel HgViewModel { get; }

        /// <summary>
        /// Offers only tools marked selectable that can diff (or merge, below); the list is
        /// filtered again each time it is read.
        /// </summary>
        public IEnumerable<IDiffMergeTool> DiffTools => DiffMergeToolsManager.DiffMergeTools.Where(t => t.IsDiffTool && t.IsSelectable);

        public IEnumerable<IDiffMergeTool> MergeTools => DiffMergeToolsManager.DiffMergeTools.Where(t => t.IsMergeTool && t.IsSelectable);

        public IDiffMergeTool DiffTool
        {
            get { return _diffTool; }
            set { SetProperty(ref _diffTool, value); }
        }

        public IDiffMergeTool MergeTool
        {
            get { return _mergeTool; }
            set { SetProperty(ref _mergeTool, value); }
        }

        /// <summary>
        /// Every ProxyMode value, in declaration order, for a picker.
        /// </summary>
        public Array ProxyModes => Enum.GetValues(typeof(ProxyMode));

        public IEnumerable<string> Themes => AppRoot.AvailableThemes.Select(t => t.Name);

        public ObservableCollection<CustomAction> CustomActions { get; }

        public CustomAction SelectedCustomAction
        {
            get { return _selectedCustomAction; }
            set { SetProperty(ref _selectedCustomAction, value); }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set { SetProperty(ref _selectedTabIndex, value); }
        }

        public ICommand AddCustomActionCommand { get; }

        public ICommand EditCustomActionCommand { get; }

        public ICommand RemoveCustomActionCommand { get; }

        public ICommand OkCommand { get; }

        private void EditCustomAction(CustomAction action, bool isNew)
        {
            // The dialog edits a clone, so a cancelled edit leaves the list entry untouched; the
            // dialog also receives the whole list.
            var vm = new CustomActionWindowViewModel(NotificationsManager, (CustomAction)action.Clone(), CustomActions);
            DialogFactoryAbstract.ShowDialog(new CustomActionWindow { DataContext = vm, Owner = GeneralHelper.GetCurrentWindow() });
            // Anything but an explicit true, whether false or null, discards the edit.
            if (vm.DialogResult != true)
                return;
            // A new action is appended. An edited copy replaces the original at the original's
            // index, which keeps the list order.
            if (isNew)
                CustomActions.Add(vm.Action);
            else
                CustomActions[CustomActions.IndexOf(action)] = vm.Action;
            // Selects the action just saved, whether new or replaced, since a replaced original is
            // no longer in the list.
            SelectedCustomAction = vm.Action;
        }
    }
}
