using System.Collections.Generic;

using Atlassian.Utilities.Attributes;

using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Repositories;

namespace SourceTree.Dvcss;

/// <summary>
/// Facade over the composed DVCS implementations. Its lookups return null rather than throwing when
/// nothing matches.
/// </summary>
[ExperimentalApi]
public interface IDvcsManager
{
	IEnumerable<IDvcs> Dvcses { get; }

	/// <summary>
	/// True means the diff is skipped. In DefaultDvcsManager, empty names and matching errors also
	/// return true.
	/// </summary>
	bool IsDiffSkippedByPattern(string filename);

	/// <summary>
	/// Gets the IDvcs object for a certain Repo Type.
	/// </summary>
	/// <param name="repoType"></param>
	IDvcs GetDvcs(RepoType repoType);

	/// <summary>
	/// Gets the DVCS instance to use as a handler for certain Repositories
	/// </summary>
	/// <param name="repoType"></param>
	IRepoHandler GetRepositoryHandler(RepoType repoType);

	/// <summary>
	/// Gets the DVCS instance to use as a handler for certain Repositories
	/// </summary>
	/// <param name="path"></param>
	IRepoHandler GetRepositoryHandler(string path);

	/// <summary>
	/// Gets the DVCS installation from a given exe path.
	/// </summary>
	/// <param name="exePath">The exe path.</param>
	/// <returns>The installation matching the exe type.</returns>
	IEnumerable<IDvcsInstallationConfiguration> DetermineDvcsInstallationsFromExe(string exePath);

	/// <summary>
	/// Returns the first supporting installation, or null when there is none.
	/// </summary>
	IDvcsInstallationConfiguration DetermineDvcsInstallationFromExe(string exePath);

	IDvcsInstallationConfiguration DetermineDvcsInstallationFromFolder(string folderPath);

	bool IsSupported(RepoType repoType);
	bool IsSupported(string dvcsName);

	void EnableSupport(RepoType repoType);
	void EnableSupport(string dvcsName);
}
