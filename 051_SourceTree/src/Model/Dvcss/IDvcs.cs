using System;
using System.Collections.Generic;

using Atlassian.Utilities.Attributes;

using SourceTree.Dvcss;
using SourceTree.Repositories;

namespace SourceTree.Model.Dvcss;

/// <summary>
/// One DVCS implementation. DefaultDvcsManager finds it by RepoType, by Acronym ignoring case, or
/// by PathRepresentsDvcsInstance.
/// </summary>
[ExperimentalApi]
public interface IDvcs : IInstallable
{
	/// <summary>
	/// IsSupported and EnableSupport compare this, ignoring case, with RepoType names, so it must
	/// equal the enum name.
	/// </summary>
	string Acronym { get; }
	string ExeName { get; }

	/// <summary>
	/// The key used by GetDvcs and GetRepositoryHandler. RepoType.None is looked up as Auto_Detect.
	/// </summary>
	RepoType RepoType { get; }

	/// <summary>
	/// The relative path to the DVCS exe when the version is embedded in Source Tree.
	/// </summary>
	/// <returns>The relative path to the embedded exe.</returns>
	string EmbeddedInstallationPath { get; }
	bool IsEnabled { get; }       /* is possible to use */
	bool IsAvailable { get; }      /* are dependencies installed */

	IDvcsVersionConfiguration DefaultEmbeddedVersion { get; }
	IDvcsInstallationConfiguration CurrentInstallationConfiguration { get; }

	IEnumerable<IDvcsVersionConfiguration> AvailableConfigurations { get; }

	IEnumerable<string> InterestingPaths { get; }

	IEnumerable<IDvcsExtension> DvcsExtensions { get; }

	string GetVersionNumber(string exePath);
	string GetVersionString(string exePath);

	/// <summary>
	/// Gets the handler suitable for dealing with Repositories backed by this DVCS implementation.
	/// </summary>
	/// <returns>The handler.</returns>
	IRepoHandler GetHandler();

	/// <summary>
	/// EnableSupport calls this immediately after Enable.
	/// </summary>
	void DetermineAvailability();

	void Install();

	/// <summary>
	/// Attempts to set the path to the exe from a 
	/// previous recorded path. This should be tried first 
	/// when a user does not specify a specific path value.
	/// </summary>
	bool EnableExistingInstallation();

	/// <summary>
	/// Attempts to set the path to the exe from a
	/// previous recorded path. This should be tried first 
	/// when a user does not specify a specific path value.
	/// </summary>
	/// <param name="promptUserToBrowse">if set to <c>true</c> [prompt user to browse].</param>
	/// <returns><c>true</c> system found exe path; else <c>false</c>/</returns>
	bool EnableExistingInstallation(bool promptUserToBrowse);

	/// <summary>
	/// Enables the bundled installation.
	/// If there is no bundled version a search is conducted 
	/// for the default system based version
	/// </summary>
	bool EnableEmbeddedInstallation();

	/// <summary>
	/// Enables the default system installation, and propts the user if 
	/// none is found.
	/// </summary>
	bool EnableDefaultSystemInstallation();

	bool InstallationIsEnabled(IDvcsInstallationConfiguration dvcsInstallationConfiguration,
		string settingNameInstallType, ToolLocation toolLocation, string settingNameSystemPath);

	/// <summary>
	/// Enables the default system installation, and propts the user if 
	/// none is found.
	/// </summary>
	/// <param name="promptUserToBrowse">if set to <c>true</c> browse to search for installation.</param>
	/// <returns><c>true</c> installation found and enabled; else <c>false</c>.</returns>
	bool EnableDefaultSystemInstallation(bool promptUserToBrowse);

	bool IsEmbeddedVersionInstalled();

	/// <summary>
	/// Exactly one registered DVCS must claim a path. If two do, GetRepositoryHandler returns null
	/// for it.
	/// </summary>
	bool PathRepresentsDvcsInstance(string path);

	#region Configurations

	/// <summary>
	/// The manager checks this before calling GetInstallationConfigurationFromExe. The folder
	/// lookup has no equivalent check.
	/// </summary>
	bool InstallationExeIsSupported(string exePath);

	/// <summary>
	/// Gets the installation configuration from an exe.
	/// </summary>
	/// <param name="exePath">The exe path.</param>
	/// <returns>The installation configuration</returns>
	IDvcsInstallationConfiguration GetInstallationConfigurationFromExe(string exePath);

	/// <summary>
	/// Gets the installation configurations from an exe.
	/// </summary>
	/// <param name="exePath">The exe path.</param>
	IEnumerable<IDvcsInstallationConfiguration> GetInstallationConfigurationsFromExe(string exePath);

	/// <summary>
	/// Gets the installation configuration from a folder.
	/// </summary>
	/// <param name="folderPath">The folder path.</param>
	/// <returns>The installation configuration</returns>
	IDvcsInstallationConfiguration GetInstallationConfigurationFromFolder(string folderPath);

	/// <summary>
	/// Gets the installation configurations from a folder.
	/// </summary>
	/// <param name="exePath">The folder path.</param>
	IEnumerable<IDvcsInstallationConfiguration> GetInstallationConfigurationsFromFolder(string exePath);

	/// <summary>
	/// Search paths in the defaultLocationsConfiguration for the installended exe.
	/// First to be found is returned and stored for later use.
	/// If all entries fail, an attempt is made to ask for the DVCS location manually.
	/// If found, it is stored for later use.
	/// </summary>
	/// <param name="promptUserToBrowse">Prompt the user to browse to the exe.</param>
	/// <param name="pathHint">The path hint.</param>
	IDvcsInstallationConfiguration FindInstallationViaFolderSearch(bool promptUserToBrowse, string pathHint);
	IDvcsInstallationConfiguration FindInstallationViaPathEnvVar();

	IDvcsInstallationConfiguration FindInstallationEmbedded();

	/// <summary>
	/// Make the Version settings persist to disk
	/// </summary>
	void Enable();

	/// <summary>
	/// Makes the Version settings NOT persist to disk
	/// </summary>
	void Disable();

	#endregion

	/// <summary>
	/// Downloads the embedded version.
	/// </summary>
	/// <returns><c>true</c> if the embedded version is downloaded and installed; else <c>false</c>.</returns>
	bool DownloadAndInstallEmbeddedVersion();

	/// <summary>
	/// Switches to the embedded version.
	/// </summary>
	/// <returns><c>true</c> if the embedded version is downloaded and installed and switched to; else <c>false</c>.</returns>
	bool SwitchToEmbeddedVersion();

	void CheckVersion();

	string SupplementalToolsPath();

	#region Properties

	bool IsEmbeddedEnabled { get; }
	bool IsSystemEnabled { get; }

	ToolLocation EnabledToolLocation { get; }

	string IgnoreFilename { get; }

	bool DownloadIsEnabled { get; }
	/* check all paths assigned to ids */
	bool PathIsSafe(string path, out string message);

	/// <summary>
	/// Header for the command that is displayed on the top-bar drop-down button for all DVCS.
	/// </summary>
	string SubRepoMenuHeader { get; }

	/// <summary>
	/// The title text that is displayed as the title for the dialog screen.
	/// </summary>
	string SubRepoTitle { get; }

	/// <summary>
	/// The message that is displayed in an alert to the user that, the specified repository already exist.
	/// </summary>
	string SubRepoAlreadyExistMessage { get; }

	/// <summary>
	/// The caption for a "submodules" or "subrepos" foldout on the top of the Sidebar.
	/// </summary>
	string SidebarSubmodulesCaption { get; }

	/// <summary>
	/// The supplementary pop-up text for the process of adding submodule or subrepo.
	/// </summary>
	string SubRepoProcessSummaryText { get; }

	#endregion
}
