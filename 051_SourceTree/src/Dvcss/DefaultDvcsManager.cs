/*
 * Picks among the imported DVCS implementations: which one handles a repo type or a repository
 * path, which install configurations an exe or folder yields, and which files are left out of
 * diffs. The constructor checks every dependency, drops null DVCS entries, subscribes to setting
 * changes and then builds the skip list, so IgnoreFilePattern drives _diffListSkipPattern from
 * construction onward. Handler lookups succeed only when exactly one DVCS matches and otherwise
 * give null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging;

using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Repositories;
using SourceTree.Security;
using SourceTree.Web;
using SourceTree.Scheduler;
using SourceTree.Utils;

namespace SourceTree.Dvcss;

[Export(typeof(IDvcsManager))]
public class DefaultDvcsManager : IDvcsManager
{
	public IEnumerable<IDvcs> Dvcses { get; }
	public IInteractionsManager InteractionsManager { get; private set; }
	public IWebManager WebManager { get; private set; }
	public IDispatcher Dispatcher { get; private set; }
	public IConfigurationManager ConfigurationManager { get; private set; }
	public IRepositoryManager RepositoryManager { get; private set; }
	public IFailureHandler FailureHandler { get; private set; }
	public IRepoProcessFactory RepoProcessFactory { get; private set; }

	private static readonly ILogger Logger = SourceTree.Logging.ApplicationLogging.GetLogger(typeof(DefaultDvcsManager));

	public IApplicationManager ApplicationManager { get; private set; }

	/// <summary>
	/// Separators for the IgnoreFilePattern setting, so "*.log;*.tmp,bin" yields three globs.
	/// </summary>
	private char[] _diffSkipGlobSeperators = new char[] { ',', ';' };
	/// <summary>
	/// Regex forms of the ignore globs, cleared and refilled by RebuildDiffSkipPattern and read by
	/// IsDiffSkippedByPattern.
	/// </summary>
	private readonly List<string> _diffListSkipPattern = new();

	[ImportingConstructor]
	public DefaultDvcsManager(
		IInteractionsManager interactionsManager,
		IWebManager webManager,
		IDispatcher dispatcher,
		IConfigurationManager configurationManager,
		IRepoProcessFactory repoProcessFactory,
		IFailureHandler failureHandler,
		IApplicationManager applicationManager,
		[ImportMany(typeof(IDvcs))] IEnumerable<IDvcs> dvcses)
	{
		Require.ArgumentNotNull(() => interactionsManager);
		InteractionsManager = interactionsManager;

		Require.ArgumentNotNull(() => webManager);
		WebManager = webManager;

		Require.ArgumentNotNull(() => dispatcher);
		Dispatcher = dispatcher;

		Require.ArgumentNotNull(() => configurationManager);
		ConfigurationManager = configurationManager;

		Require.ArgumentNotNull(() => repoProcessFactory);
		RepoProcessFactory = repoProcessFactory;

		Require.ArgumentNotNull(() => failureHandler);
		FailureHandler = failureHandler;

		Require.ArgumentNotNull(() => applicationManager);
		ApplicationManager = applicationManager;

		Require.ArgumentNotNull(() => dvcses);
		var dvcsLst = dvcses.ToList();

		// A null entry is dropped rather than rejected, so Dvcses never holds null and the later
		// lambdas can read d.RepoType and d.Acronym without checks.
		if (dvcsLst.Contains(null))
		{
			Logger.LogError("Dvcs list contains a null entry, ignoring");
			if (Logger.IsEnabled(LogLevel.Debug))
			{
				foreach (var d in dvcsLst)
				{
					Logger.LogDebug("incoming dvcs entry [{0}]", d);
				}
			}
			Dvcses = dvcsLst.Where(d => d != null).ToList();

			if (Logger.IsEnabled(LogLevel.Debug))
			{
				foreach (var d in Dvcses)
				{
					Logger.LogDebug("Stored dvcs entry [{0}]", d);
				}
			}
		}
		else
		{
			Dvcses = dvcsLst;
		}

		// Only a change to IgnoreFilePattern rebuilds the skip list; the handler is attached
		// before the first build so the list follows later edits.
		ConfigurationManager.OnSettingChanged += (s, e) =>
		{
			if (e.PropertyName == "IgnoreFilePattern")
				{
					RebuildDiffSkipPattern();
				}
			};

		RebuildDiffSkipPattern();
	}

	/// <summary>
	/// Returns true for a null or empty name, for a case-insensitive match against any pattern, and
	/// when matching throws, including the one-second regex timeout, so a failure skips the diff
	/// rather than showing it.
	/// </summary>
	public bool IsDiffSkippedByPattern(string filename)
	{
		if (string.IsNullOrEmpty(filename))
		{
			return true;
		}
		try
		{
			return _diffListSkipPattern.Any(pattern => Regex.IsMatch(filename, pattern, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)));
		}
		catch (RegexMatchTimeoutException)
		{
			Logger.LogDebug("DefaultDvcsManager.IsDiffSkippedByPattern regex timeout");
			return true;
		}
		catch (Exception)
		{
			return true;
		}
	}

	private void RebuildDiffSkipPattern()
	{
		_diffListSkipPattern.Clear();
		// A missing setting gives an empty string, which splits into nothing and leaves the list
		// empty, so no file is skipped by pattern.
		var filePattern = ConfigurationManager.GetSettingValue<string>("IgnoreFilePattern", "");

		foreach (var pattern in filePattern.Split(_diffSkipGlobSeperators, StringSplitOptions.RemoveEmptyEntries))
		{
			// Each glob is trimmed first, so "*.png; *.jpg" gives "*.png" and "*.jpg".
			_diffListSkipPattern.Add(pattern.Trim().GlobToRegex());
		}
	}

	public IDvcs GetDvcs(RepoType repoType)
	{
		return Dvcses.FirstOrDefault(d => d.RepoType.Equals(repoType));
	}

	public IRepoHandler GetRepositoryHandler(RepoType repoType)
	{
		// RepoType.None is treated as Auto_Detect before matching.
		if (repoType == RepoType.None)
		{
			repoType = RepoType.Auto_Detect;
		}
		var system = Dvcses.Where(system => system.RepoType.Equals(repoType));

		if (!system.Any())
		{
			Trace.WriteLine($"Called GetRepositoryHandler with unsupported RepoType [{repoType}]");
			return null;
		}

		// Exactly one DVCS must claim the type; two matches are traced and give null rather than
		// picking one.
		if (system.Count() > 1)
		{
			Trace.WriteLine($"Called GetRepositoryHandler found multiple DVCS instances for RepoType [{repoType}]");
			return null;
		}

		return system.First().GetHandler();
	}

	public IRepoHandler GetRepositoryHandler(string path)
	{
		// Each DVCS is asked whether the path is one of its repositories; as with the RepoType
		// overload, zero or several claims give null.
		var system = Dvcses.Where(system => system.PathRepresentsDvcsInstance(path));

		if (!system.Any())
		{
			Trace.WriteLine($"Called GetRepositoryHandler with unsupported path [{path}]");
			return null;
		}

		if (system.Count() > 1)
		{
			Trace.WriteLine($"Called GetRepositoryHandler found multiple DVCS instances for path [{path}]");
			return null;
		}

		return system.First().GetHandler();
	}

	public IEnumerable<IDvcsInstallationConfiguration> DetermineDvcsInstallationsFromExe(string exePath)
	{
		var candidates = Dvcses.Where(system => system.InstallationExeIsSupported(exePath)).Select(system => system.GetInstallationConfigurationFromExe(exePath));
		// Materialises the query once so the emptiness check and the caller do not each rerun the
		// DVCS probes.
		var list = candidates as IList<IDvcsInstallationConfiguration> ?? candidates.ToList();
		if (!list.Any())
		{
			Logger.LogDebug("No recognised DVCS installations from exe path [{0}]", exePath);
			// No supported DVCS gives null, not an empty sequence, so callers must check for null.
			return null;
		}

		return list;
	}

	public IDvcsInstallationConfiguration DetermineDvcsInstallationFromExe(string exePath)
	{
		var candidates = Dvcses.Where(system => system.InstallationExeIsSupported(exePath)).Select(system => system.GetInstallationConfigurationFromExe(exePath));
		var list = candidates as IList<IDvcsInstallationConfiguration> ?? candidates.ToList();
		if (!list.Any())
		{
			Logger.LogDebug("No recognised DVCS installations from exe path [{0}]", exePath);
			return null;
		}

		// With several matches the first in Dvcses order wins.
		return list.First();
	}

	public IDvcsInstallationConfiguration DetermineDvcsInstallationFromFolder(string folderPath)
	{
		// Every DVCS contributes an entry, so null is returned only when Dvcses is empty;
		// otherwise the first DVCS's answer is returned.
		var candidates = Dvcses.Select(system => system.GetInstallationConfigurationFromFolder(folderPath));
		var list = candidates as IList<IDvcsInstallationConfiguration> ?? candidates.ToList();
		if (!list.Any())
		{
			Logger.LogDebug("No recognised DVCS installations from folder path [{0}]", folderPath);
			return null;
		}

		return list.First();
	}

	public bool IsSupported(RepoType repoType)
	{
		// Compares the enum member's name with each DVCS Acronym.
		return IsSupported(repoType.ToString());
	}

	public bool IsSupported(string dvcsName)
	{
		if (string.IsNullOrWhiteSpace(dvcsName))
		{
			Logger.LogDebug("Unable to determine support for DVCS [{0}]", dvcsName);
			return false;
		}

		// Acronyms are compared ignoring case under the current culture; blank or unmatched names
		// give false.
		var dvcs = Dvcses.FirstOrDefault(d => dvcsName.Equals(d.Acronym, StringComparison.CurrentCultureIgnoreCase));
		if (dvcs == null)
		{
			Logger.LogDebug("Unable to find support for DVCS [{0}]", dvcsName);
			return false;
		}

		return true;
	}

	public void EnableSupport(RepoType repoType)
	{
		EnableSupport(repoType.ToString());
	}

	public void EnableSupport(string dvcsName)
	{
		if (string.IsNullOrWhiteSpace(dvcsName))
		{
			Logger.LogDebug("Unable to enable support for DVCS [{0}]", dvcsName);
			return;
		}

		var dvcs = Dvcses.FirstOrDefault(d => dvcsName.Equals(d.Acronym, StringComparison.CurrentCultureIgnoreCase));
		if (dvcs == null)
		{
			Logger.LogDebug("Unable to find support for DVCS [{0}]", dvcsName);
			return;
		}

		// Enable runs before DetermineAvailability so availability is judged after enabling; blank
		// or unknown names return without action.
		dvcs.Enable();
		dvcs.DetermineAvailability();
	}
}
