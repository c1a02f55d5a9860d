using System.Diagnostics;

using Atlassian.Utilities.Attributes;

namespace SourceTree.Model.Dvcss;

/// <summary>
/// A located installation. VerifyInstallation reports whether it matches a known version.
/// </summary>
[ExperimentalApi]
public interface IDvcsInstallationConfiguration
{
	IDvcsVersionConfiguration VersionConfiguration { get; }
	string HomePath { get; }
	string ActualVersion { get; }

	string ExeFolder { get; }
	string ExePath { get; }

	/// <summary>
	/// Verifies the installation.
	/// </summary>
	/// <returns><c>true</c> matches known verion; else <c>false</c>.</returns>
	bool VerifyInstallation();

	string PortableArchivePath { get; }

	ProcessStartInfo GetPromptProcessStartInfo(string path);
}
