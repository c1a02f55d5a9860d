/*
 * Names an installable component's archive and install paths, download URL and final step,
 * optionally prompting the user.
 */
using System;

using SourceTree.Model.Dvcss;

namespace SourceTree.Dvcss;

public interface IInstallable
{
	string Name { get; }
	string PortableArchivePath { get; }

	string GetInstallationPath(IDvcs parentDvcs);

	string InstallationPath { get; }

	Uri GetDownloadUrl();

	void CompleteInstallation(bool promptUser);
}
