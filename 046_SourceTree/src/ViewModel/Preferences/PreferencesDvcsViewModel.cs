/*
 * Wraps the version control system of one repo type. The embedded, system and download commands
 * change its installation inside BusyAction, and Refresh then rereads the path and version that
 * are shown.
 */
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Model;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel.Preferences
{
	/// <summary>
	/// The Git or Mercurial page: which installation is used (embedded or the system's), its path and version.
	/// </summary>
	public class PreferencesDvcsViewModel : PreferencesDvcsAbstractViewModel
	{
		public PreferencesDvcsViewModel(IApplicationManager applicationManager, IConfigurationManager configurationManager, IDispatcher dispatcher, IDvcsManager dvcsManager,
			INotificationsManager notificationsManager, RepoType repoType, string systemPathSettingName)
			: base(applicationManager, configurationManager, dispatcher, dvcsManager, notificationsManager)
		{
			Dvcs = dvcsManager.GetDvcs(repoType);
			// These three commands are disabled when the manager returns no Dvcs for the repo
			// type; download also needs the Dvcs to allow downloading.
			UseEmbeddedDvcsCommand = new RelayCommand(p => Run(() => Dvcs.EnableEmbeddedInstallation()), p => Dvcs != null);
			UseSystemDvcsCommand = new RelayCommand(p => Run(() => Dvcs.EnableDefaultSystemInstallation(true)), p => Dvcs != null);
			DownloadEmbeddedDvcsCommand = new RelayCommand(p => Run(() => Dvcs.DownloadAndInstallEmbeddedVersion()), p => Dvcs != null && Dvcs.DownloadIsEnabled);
			// Has no test: it only blanks the setting named by systemPathSettingName, e.g.
			// "GitSystemPath", and then refreshes like the other commands.
			ClearCachedSystemDvcsPathCommand = new RelayCommand(p => Run(() => ConfigurationManager.SetSettingValue(systemPathSettingName, string.Empty)));
			Refresh();
		}

		public IDvcs Dvcs { get; }

		private void Run(System.Action action)
		{
			BusyAction(action);
			Refresh();
		}

		private void Refresh()
		{
			// A missing Dvcs or installation configuration shows as empty text rather than null.
			DvcsPathText = Dvcs?.CurrentInstallationConfiguration?.ExePath ?? string.Empty;
			DvcsVersionText = Dvcs?.CurrentInstallationConfiguration?.ActualVersion ?? string.Empty;
		}
	}
}
