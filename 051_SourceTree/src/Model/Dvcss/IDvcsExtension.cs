/*
 * An installable DVCS add-on; most members take the parent DVCS, which SetParent can also set.
 */
using System.Collections.Generic;

using SourceTree.Dvcss;

namespace SourceTree.Model.Dvcss;

public interface IDvcsExtension : IInstallable
{
	bool DownloadAndInstall(IDvcs parentDvcs);
	bool IsInstalled(IDvcs parentDvcs);
	IEnumerable<string> CommandLineArgs { get; }
	void SetParent(IDvcs dvcs);
	Dictionary<string, string> GetEnvVariables(IDvcs parentDvcs);
}
