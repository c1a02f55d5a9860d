/*
 * Builds Mercurial command-line processes and edits hgrc-style configuration for flow branching,
 * proxy, diff and merge tools, extensions, patches, parent commits and branch closing, filling
 * this partial handler's share of its capability interfaces. Command builders start from
 * GetDefaultExeArgs, append subcommand arguments, and wrap them with RepoProcessFactory using the
 * shared ExePath and CustomEnvironment; most return the process unrun so the caller decides when
 * to execute it. Configuration writers open a ConfigFile on either the global hgrc or the
 * application's own config file, change keys, then Save, and log any exception instead of
 * throwing. Extension state is split between persisted setting collections and the installed core
 * extension table, and LoadExtensions merges them into ExtensionsCache. Members for features this
 * handler does not provide return fixed values: null, empty collections, true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.Repositories;

namespace SourceTree.Repo
{
	public partial class RepoHandlerHg :
		RepoHandlerBase,
		IRepoHandler,
		IArchiveSupport,
		ICloneSupport,
		ICherryPickSupport,
		IConfigurationSupport,
		ICoreSupport,
		ICommitSupport,
		IDiffSupport,
		IExtensionSupport,
		IFileInteractionSupport,
		IFlowSupport,
		IFetchSupport,
		IGraftSupport,
		IInitSupport,
		ILargeFileSupport,
		ILogSupport,
		IBranchSupport,
		IMergeSupport,
		IMoveSupport,
		IPullSupport,
		IPushSupport,
		ISearchSupport,
		IStashSupport,
		IStatusSupport,
		IStripSupport,
		ISubmoduleSupport,
		ITagSupport,
		IPatchSupport,
		IUpdateSupport,
		ISubtreeSupport,
		IRebaseSupport,
		ISvnSupport,
		IExternalDiffSupport,
		ITerminalSupport,
		IIgnoreSupport
	{
		/// <summary>
		/// Builds `hg flow -y hotfix start &lt;name&gt;`. An illegal name yields an invalid process
		/// carrying the localized message, so callers get a failing process rather than an
		/// exception.
		/// </summary>
		public IRepoProcess GetFlowHotfixStartProcess(string path, string name, string @base)
		{
			if (!DvcsHelper.IsLegalName(name))
				return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "name"));

			var args = GetDefaultExeArgs(path, "flow");
			args.Add("-y");
			args.Add("hotfix");
			args.Add("start");
			args.Add(name);

			// A null or empty base leaves the -r option out entirely.
			if (!string.IsNullOrEmpty(@base))
			{
				args.Add("-r");
				args.Add(@base);
			}

			return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetFlowHotfixStartProcess");
		}

		/// <summary>
		/// Returns the processes to run in order: the hotfix finish, then, only when PushAfter is
		/// set, a push to GetDefaultPushRemote. An illegal name yields a list holding a single
		/// invalid process.
		/// </summary>
		public IEnumerable<IRepoProcess> GetFlowHotfixFinishProcesses(string path, string name, string msg, FlowFinishOptions opts)
		{
			if (!DvcsHelper.IsLegalName(name))
				return new List<IRepoProcess>
				{
					RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "name"))
				};

			var args = GetDefaultExeArgs(path, "flow");
			args.Add("-y");
			args.Add("hotfix");
			args.Add("finish");
			args.Add(name);

			var ret = new List<IRepoProcess>(2);
			ret.Add(RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetFlowHotfixFinishProcesses"));

			if (opts.HasFlag(FlowFinishOptions.PushAfter))
				ret.Add(GetPushProcess(path, GetDefaultPushRemote(path), null, null, false));

			return ret;
		}

		/// <summary>
		/// These six members delegate to two shared helpers, passing the flow kind as feature,
		/// release or hotfix.
		/// </summary>
		public string GetFlowCurrentFeatureName(string path) => GetFlowCurrentState(path, "feature");

		public string GetFlowCurrentReleaseName(string path) => GetFlowCurrentState(path, "release");

		public string GetFlowCurrentHotfixName(string path) => GetFlowCurrentState(path, "hotfix");

		public IEnumerable<string> GetFlowFeatureList(string path, out string current) => GetFlowList(path, "feature", out current);

		public IEnumerable<string> GetFlowReleaseList(string path, out string current) => GetFlowList(path, "release", out current);

		public IEnumerable<string> GetFlowHotfixList(string path, out string current) => GetFlowList(path, "hotfix", out current);

		/// <summary>
		/// Before `hg flow version` is built, every non-empty flow prefix must be a legal ref name,
		/// with path separators allowed. Empty prefixes are skipped, and the first illegal one
		/// returns an invalid process whose message names that prefix's key.
		/// </summary>
		public IRepoProcess GetFlowVersionProcess(string path)
		{
			var flowPrefixes = GetFlowPrefixes(path);
			foreach (var flowPrefix in flowPrefixes)
			{
				if (!string.IsNullOrEmpty(flowPrefix.Value) && !DvcsHelper.IsLegalName(flowPrefix.Value, LegalRefNameOptions.AllowPathSeparators))
					return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "flow prefix for " + flowPrefix.Key));
			}

			var args = GetDefaultExeArgs(path, "flow");
			args.Add("version");

			return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetFlowVersionProcess");
		}

		/// <summary>
		/// GetFlowInstallationStatusMessage(Version) treats any version above 0.0 as installed, so
		/// the 0.0 returned after a failed run or unparsable output reads as needing installation.
		/// A failed run is logged as an error together with its error output.
		/// </summary>
		public Version GetFlowVersion(string path)
		{
			var version = new Version();

			var stat = GetFlowVersionProcess(path);
			if (stat.Run())
			{
				// Parse output: "hg flow version 3.11.0"
				var output = stat.Output;
				var outputComponents = output.Split(' ');

				// This expects at least three space-separated words, with the version as the
				// last. On failure the result stays at the default Version 0.0.
				if (outputComponents.Length <= 2 || !Version.TryParse(outputComponents[outputComponents.Length - 1], out var parsedVersion))
				{
					Logger.LogDebug("Unable to parse Hg-Flow version {output}");
				}
				else
					version = parsedVersion;
			}
			else
				Logger.LogError($"Unable to get Hg-Flow version: {stat.ErrorOutput}");

			return version;
		}

		/// <summary>
		/// These presence checks report true for any path or version; the only version-based
		/// decision is made by the Version overload of GetFlowInstallationStatusMessage.
		/// </summary>
		public bool IsFlowInstalled(string path) => true;

		public bool IsFlowRecommendedVersionInstalled(string path) => true;

		public bool IsFlowRecommendedVersionInstalled(Version version) => true;

		public string GetFlowInstallationStatusMessage(Version version)
		{
			return version > new Version() ? Messages.HgFlowIsInstalled : Messages.HgFlowNeedsInstalling;
		}

		/// <summary>
		/// Because IsFlowInstalled is always true, this overload always returns the installed
		/// message.
		/// </summary>
		public string GetFlowInstallationStatusMessage(string path)
		{
			return IsFlowInstalled(path) ? Messages.HgFlowIsInstalled : Messages.HgFlowNeedsInstalling;
		}

		/// <summary>
		/// Writes the http_proxy section of the global hgrc, with host formed as server:port; for
		/// example, a server named proxyhost and port 8080 give proxyhost:8080. The password is
		/// converted to a plain string so that it can be stored in the file.
		/// </summary>
		public void SetProxySettings(string server, int port, string username, SecureString password)
		{
			try
			{
				var config = new ConfigFile(GetGlobalHgrc(), true, true, true, LineEndingType.Unix);

				var hostString = $"{server}:{port}";
				config.SetConfigValue("host", hostString, "http_proxy");

				// Credentials are written only when the username is non-empty and the password is
				// non-null; otherwise any existing user and passwd entries are left unchanged.
				if (!string.IsNullOrEmpty(username) && password != null)
				{
					config.SetConfigValue("user", username, "http_proxy");
					config.SetConfigValue("passwd", password.ToUnsecureString(), "http_proxy");
				}

				config.Save();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Unable to write file {0} to update proxy settings", GetGlobalHgrc());
			}
		}

		/// <summary>
		/// Removes the whole http_proxy section, so the host and the credentials go together.
		/// </summary>
		public void ClearProxySettings()
		{
			try
			{
				var config = new ConfigFile(GetGlobalHgrc(), true, true, true, LineEndingType.Unix);
				config.RemoveSection("http_proxy");
				config.Save();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Unable to write file {0} to update proxy settings", GetGlobalHgrc());
			}
		}

		/// <summary>
		/// Stores the diff command in the application's own config file rather than the global
		/// hgrc. The key is rewritten only when its stored value differs.
		/// </summary>
		public void ConfigureDiffTool(string cmd, string args)
		{
			try
			{
				var config = new ConfigFile(GetSourceTreeConfigFilename(), true, true, true, LineEndingType.Unix);

				/* We use one diff helper command for all diff invocations, so putting options in
				 * extdiff.opts.sourcetreediff (which appends to it) complicates everything. */
				if (!string.Equals(config.GetConfigValueForKey("extdiff.cmd.sourcetreediff"), cmd))
					config.SetConfigValue("extdiff.cmd.sourcetreediff", cmd);
				// The opts entry is removed on every call, so any extra arguments reach the tool
				// only through the command string itself.
				config.RemoveConfigValueForKey("extdiff.opts.sourcetreediff");

				config.Save();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Unable to write file {0} to update diff settings", GetSourceTreeConfigFilename());
			}
		}

		/// <summary>
		/// Registers a merge tool named sourcetreemerge in the application's config file and
		/// translates the caller's placeholders into Mercurial's merge-tool variables. Each key is
		/// set only when its stored value differs, but the file is saved on every call.
		/// </summary>
		public void ConfigureMergeTool(string cmd, string args, bool trustExitCode, bool keepBackup)
		{
			try
			{
				var config = new ConfigFile(GetSourceTreeConfigFilename(), true, true, true, LineEndingType.Unix);

				// Replace is ordinal and case-sensitive, so only the upper-case placeholders are
				// translated; for example, `$LOCAL $REMOTE -o $MERGED` becomes `$local $other -o
				// $output`.
				var escapedArgs = args;

				/* Munge placeholders from $LOCAL/$REMOTE/$BASE/$MERGED to $local/$other/$base/$output */
				escapedArgs = escapedArgs.Replace("$LOCAL", "$local");
				escapedArgs = escapedArgs.Replace("$REMOTE", "$other");
				escapedArgs = escapedArgs.Replace("$BASE", "$base");
				escapedArgs = escapedArgs.Replace("$MERGED", "$output");
				// Escaped quotes (backslash followed by a double quote) are removed rather than
				// unescaped. For example, `\"$MERGED\"` first becomes `\"$output\"` and then
				// `$output`.
				escapedArgs = escapedArgs.Replace("\\\"", "");

				if (!string.Equals(config.GetConfigValueForKey("merge-tools.sourcetreemerge.executable"),
					cmd))
					config.SetConfigValue("merge-tools.sourcetreemerge.executable", cmd);
				if (!string.Equals(config.GetConfigValueForKey("merge-tools.sourcetreemerge.args"),
					escapedArgs))
					config.SetConfigValue("merge-tools.sourcetreemerge.args",
						escapedArgs);

				// These tool options are fixed: premerge, checkconflicts and binary are on and gui
				// is off, each stored as the string True or False.
				const string premerge = "True";
				const string checkconflicts = "True";
				const string binary = "True";
				const string gui = "False";

				if (!string.Equals(config.GetConfigValueForKey("merge-tools.sourcetreemerge.premerge"), premerge))
					config.SetConfigValue("merge-tools.sourcetreemerge.premerge", premerge);
				if (!string.Equals(config.GetConfigValueForKey("merge-tools.sourcetreemerge.checkconflicts"), checkconflicts))
					config.SetConfigValue("merge-tools.sourcetreemerge.checkconflicts", checkconflicts);
				if (!string.Equals(config.GetConfigValueForKey("merge-tools.sourcetreemerge.binary"), binary))
					config.SetConfigValue("merge-tools.sourcetreemerge.binary", binary);
				if (!string.Equals(config.GetConfigValueForKey("merge-tools.sourcetreemerge.gui"), gui))
					config.SetConfigValue("merge-tools.sourcetreemerge.gui", gui);

				config.Save();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Unable to write file {0} to update merge settings", GetSourceTreeConfigFilename());
			}
		}

		/// <summary>
		/// Both methods return null, so the caller receives no stored value for these options.
		/// </summary>
		public bool? GetMergeToolTrustExitCode() => null;

		public bool? GetMergeToolKeepBackup() => null;

		/// <summary>
		/// Counts incoming changes from the default path and outgoing changes to default-push,
		/// using default when default-push is absent. With localOnly set, both counts stay 0 and
		/// the method returns false; otherwise it returns true, even when no comparison could be
		/// made.
		/// </summary>
		public bool GetIncomingOutgoingChanges(string path, bool localOnly, bool prune, bool fetchTags, out uint incoming, out uint outgoing)
		{
			incoming = 0;
			outgoing = 0;

			if (localOnly)
				return false;

			var repos = GetRemoteRepositories(path);

			// Find default and default push path
			string incomingOrPushFrom = null;
			string incomingFrom = null;
			string outgoingTo = null;
			// The default key sets incomingFrom, and it sets outgoingTo only if default-push has
			// not been seen yet; default-push always takes outgoingTo, whatever the key order.
			foreach (var k in repos.Keys)
			{
				if (k.Equals("default"))
				{
					incomingFrom = k;
					if (outgoingTo == null) outgoingTo = k;
				}
				else if (k.Equals("default-push"))
				{
					outgoingTo = k;
				}
			}

			// Worked cases: a single path named upstream is used for both lookups, and a lone
			// default-push is used for both as well. Two paths with neither default nor
			// default-push, or default-push plus one other path, return true with both counts left
			// at 0. An empty path table also returns true with zeros.
			if (incomingFrom == null || outgoingTo == null)
			{
				// If only 1 path is configured, then we can always check they're identical
				if (repos.Count == 1)
				{
					incomingOrPushFrom = repos.First().Key;
				}
				else
				{
					// multiple paths, if neither default or default-push is configured we can't check
					return true;
				}
			}

			GetIncomingChanges(path, incomingFrom ?? incomingOrPushFrom, out incoming);
			// The outgoing count is cast to uint, while GetIncomingChanges writes its count
			// straight into the incoming out parameter.
			outgoing = (uint)GetOutgoingChangesCount(path, outgoingTo ?? incomingOrPushFrom);

			return true;
		}

		/// <summary>
		/// Enables the eol extension in the global hgrc only when eol, hgext.eol and
		/// hgext.win32text are all absent from [extensions], so an existing line-ending extension
		/// is not doubled. The file is saved either way.
		/// </summary>
		public void SetupLineEndingHandling(string isAutoCrlf)
		{
			try
			{
				var config = new ConfigFile(GetGlobalHgrc(), true, true, true, LineEndingType.Unix);

				var hasWin = config.GetConfigValueForKey("hgext.win32text", "extensions") != null;

				var useEOL = config.GetConfigValueForKey("eol", "extensions") == null &&
							 config.GetConfigValueForKey("hgext.eol", "extensions") == null && !hasWin;

				if (useEOL)
				{
					// An empty value under [extensions] tells Mercurial to load the extension that
					// ships with it, by name.
					config.SetConfigValue("eol", string.Empty, "extensions");
				}

				config.Save();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Unable to write file {0} to update line ending settings", GetGlobalHgrc());
			}
		}

		/// <summary>
		/// Casts the current installation's version configuration to the Mercurial kind and returns
		/// its CoreExtensions table, keyed by extension name.
		/// </summary>
		public Dictionary<string, string> GetCoreExtensions()
		{
			return ((IHgVersionConfiguration)Dvcs.CurrentInstallationConfiguration.VersionConfiguration).CoreExtensions;
		}

		/// <summary>
		/// Reads the persisted list of enabled user extensions and always adds win32text and eol,
		/// so both count as enabled even when they were never saved.
		/// </summary>
		public HashSet<string> GetEnabledUserExtensions()
		{
			var exts = ConfigurationManager.GetSettingValue("HgUserEnabledExtensions", new StringCollection());
			HashSet<string> ext;
			if (exts != null)
				ext = new HashSet<string>(exts.Cast<string>());
			else
				ext = new HashSet<string>();

			if (!ext.Contains("win32text")) ext.Add("win32text");
			if (!ext.Contains("eol")) ext.Add("eol");

			return ext;
		}

		/// <summary>
		/// Returns the persisted names of core extensions that were switched off, or an empty set
		/// when none are stored.
		/// </summary>
		public HashSet<string> GetDisabledInternalExtensions()
		{
			var exts = ConfigurationManager.GetSettingValue("HgUserDisabledInternalExtensions", new StringCollection());

			if (exts != null)
				return new HashSet<string>(exts.Cast<string>());

			return new HashSet<string>();
		}

		public void SetPushBranchDefaultOption(PushBranchDefaultOption pushDefault)
		{
			// No-op
		}

		/// <summary>
		/// Reports ConvertNothingToMatching for any path; the setter above stores nothing.
		/// </summary>
		public PushBranchDefaultOption GetPushBranchDefaultOption(string path)
		{
			return PushBranchDefaultOption.ConvertNothingToMatching;
		}

		/// <summary>
		/// Persists each set only when it differs from the stored one, then calls CheckExtensions
		/// once if either set changed. Because GetEnabledUserExtensions always adds win32text and
		/// eol, a passed set that lacks them never compares equal and is written again.
		/// </summary>
		public void SetUserExtensionsEnabled(HashSet<string> enabledexts, HashSet<string> disabledexts)
		{
			var oldEnabled = GetEnabledUserExtensions();
			var changed = false;
			if (!enabledexts.SequenceEqual(oldEnabled))
			{
				var ext = new StringCollection();
				foreach (var e in enabledexts)
				{
					ext.Add(e);
				}

				ConfigurationManager.SetSettingValue("HgUserEnabledExtensions", ext);
				changed = true;
			}

			var oldDisabled = GetDisabledInternalExtensions();
			if (!disabledexts.SequenceEqual(oldDisabled))
			{
				var ext = new StringCollection();
				foreach (var e in disabledexts)
				{
					ext.Add(e);
				}

				ConfigurationManager.SetSettingValue("HgUserDisabledInternalExtensions", ext);
				changed = true;
			}

			if (changed)
				CheckExtensions();
		}

		/// <summary>
		/// Does nothing; SetUserExtensionsEnabled already persists extension choices when it is
		/// called.
		/// </summary>
		public void SaveExtensions()
		{
		}

		/// <summary>
		/// Large-file support is reported as absent: the version process is null and installation
		/// checks are false. Init, track, untrack and the oversize check return true without doing
		/// anything, and the list of tracked files is empty.
		/// </summary>
		public IRepoProcess GetLargeFileSupportVersionProcess()
		{
			return null;
		}

		public bool IsLargeFileSupportInstalled()
		{
			return false;
		}

		public bool IsLargeFileSupportRecommendedVersionInstalled(Version version)
		{
			return false;
		}

		public bool LargeFilesInit(string path)
		{
			return true;
		}

		public IEnumerable<string> GetLargeFilesTracked(string path)
		{
			return new List<string>();
		}

		public bool CheckForOversizedFiles(IEnumerable<string> files, Model.Repository repo)
		{
			return true;
		}

		public bool LargeFilesTrack(string path, IEnumerable<string> exts)
		{
			return true;
		}

		public bool LargeFilesUnTrack(string path, IEnumerable<string> exts)
		{
			return true;
		}

		public bool NeedsLargeFilesPull(string path)
		{
			return false;
		}

		/// <summary>
		/// Builds the editable extension list in two passes, user extensions from the global hgrc
		/// that are not core, then every core extension, and stores the result in ExtensionsCache
		/// before returning it. User entries are enabled when they appear in the persisted enabled
		/// set; core entries are enabled unless they appear in the disabled set.
		/// </summary>
		public List<DvcsExtension> LoadExtensions()
		{
			var userExts = GetUserExtensions();
			var enabledUserExts = GetEnabledUserExtensions();

			var coreExts = GetCoreExtensions();
			var disabledInternalExts = GetDisabledInternalExtensions();

			var ret = new List<DvcsExtension>(userExts.Count);

			/* Given a user extension and value, check against all core extensions.
			 * I.e. Don't add keys if:
			 * - the core extension looks like "logentries", and the user extension looks like "hgext.logentries"
			 * - the core extension looks like "hgext.logentries", and the user extension looks like "hgext.logentries"
			 * - the core extension looks like "hgext.logentries", and the user extension looks like "logentries" */
			foreach (var eu in userExts)
			{
				var name = eu.Key;
				// A user key is skipped when it, or the key with hgext. prefixed, is a core key;
				// for example, user rebase is skipped when the core table holds hgext.rebase.
				if (coreExts.ContainsKey(name) || coreExts.ContainsKey($"hgext.{name}")) continue;

				var location = eu.Value;
				// Removes the six-character hgext. prefix so names match the persisted sets; for
				// example, hgext.purge becomes purge.
				if (name.StartsWith("hgext.")) name = name.Substring(6);

				var userEnabled = enabledUserExts.Contains(name);
				// An empty hgrc value has no path to display, so it takes the core label in its
				// place.
				if (string.IsNullOrEmpty(location))
				{
					location = Labels.HgExtCore;
				}

				var dvcsExtension = new DvcsExtension
				{
					Enabled = userEnabled,
					Name = name,
					Location = location,
					IsInternal = false,
					IsEditable = true
				};

				ret.Add(dvcsExtension);
			}

			foreach (var ec in coreExts)
			{
				var name = ec.Key;
				if (name.StartsWith("hgext.")) name = name.Substring(6);

				var userEnabled = !disabledInternalExts.Contains(name);

				// Only hgsubversion, shelve and hgflow are marked editable among the core
				// extensions.
				var editable = name.Equals("hgsubversion") || name.Equals("shelve") ||
				               name.Equals("hgflow");

				var dvcsExtension = new DvcsExtension {
					Enabled = userEnabled,
					Name = name,
					Location = Labels.HgExtInternal,
					IsInternal = true,
					IsEditable = editable
				};

				ret.Add(dvcsExtension);
			}

			ExtensionsCache = ret;

			return ret;
		}

		/// <summary>
		/// Collects extension name and value pairs from the global hgrc alone.
		/// </summary>
		public Dictionary<string, string> GetUserExtensions()
		{
			var exts = new Dictionary<string, string>();

			ExtractHgExtensionsFromFile(GetGlobalHgrc(), exts);

			return exts;
		}

		/// <summary>
		/// Rewrites the application's config file to use git-style diffs, turn off subrepo commits
		/// in the ConfigUiSection section, use the bundled plink as the ssh command, and point to a
		/// bundled CA bundle when the global config names none.
		/// </summary>
		public void UpdateLocalConfigFile()
		{
			try
			{
				var config = new ConfigFile(GetSourceTreeConfigFilename(), true, true, true, LineEndingType.Unix);

				config.SetConfigValue("git", "True", "diff");
				config.SetConfigValue("commitsubrepos", "no", ConfigUiSection);

				var plinkPath = FileHelper.CombinePath(ConfigurationManager.PuttyDirectory, "plink.exe");
				// The pattern matches any whitespace character, so a plink path that contains a
				// space is wrapped in double quotes.
				if (Regex.IsMatch(plinkPath, @"\s"))
					plinkPath = $"\"{plinkPath}\""; //Mercurial has issues with ssh executable path if there are spaces
				config.SetConfigValue("ui.ssh", plinkPath);

				// The local cacerts entry is always removed first. It is set again only when the
				// global config has no cacerts value and cacert.pem exists under BasePath;
				// otherwise the global value applies.
				config.RemoveConfigValueForKey("cacerts", "web"); //remove broken configs
				if (string.IsNullOrEmpty(GetGlobalConfig("cacerts", "web")))
				{
					var caCertPath = FileHelper.CombinePath(BasePath, "cacert.pem");
					if (FileHelper.FileExists(caCertPath))
						config.SetConfigValue("cacerts", caCertPath, "web");
				}

				config.Save();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Unable to write file {0} to update settings", GetSourceTreeConfigFilename());
			}
		}

		public IEnumerable<LogRow> GetParentCommitDetails(string path)
		{
			/* hg parents output: rev, node, parents, date, branch, author, description's first line, and tags */
			return GetParentCommitDetails(path, null);
		}

		/// <summary>
		/// Runs `hg parents` immediately, optionally for one revision, with a template that
		/// separates fields with the record-separator character and ends each record with a
		/// separator and a newline. A failed run returns an empty list.
		/// </summary>
		public IEnumerable<LogRow> GetParentCommitDetails(string path, string commit)
		{
			/* hg parents output: rev, node, parents, date, branch, author, description's first line, and tags */
			var args = GetDefaultExeArgs(path, "parents");
			args.Add(LogTemplateParameter);
			args.Add(
				"{rev}\u001E{node}\u001E{parents}\u001E{date|isodatesec}\u001E{branches}\u001E{author}\u001E{desc|firstline}\u001E{tags}\u001E\n");
			if (!string.IsNullOrEmpty(commit))
			{
				args.Add("-r");
				args.Add(commit);
			}

			var stat = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetParentCommitDetails");
			stat.Run();

			var ret = new List<LogRow>();

			if (stat.Success)
			{
				var output = stat.Output.RemoveUnicodeLineSeparators();
				var lines = output.ToArrayOfLines();
				foreach (var line in lines)
				{
					var parts = line.Split('\u001E');
					// A well-formed line splits into nine parts, the last one empty because of the
					// trailing separator; lines with fewer than eight parts are logged and
					// skipped.
					if (parts.Length < 8)
					{
						Logger.LogDebug("Error parsing hg parents output: {0}", line);
						continue;
					}

					var date = parts[3];
					DateTime dateObj;
					// An unparsable date leaves dateObj at its default, DateTime.MinValue.
					DateTime.TryParse(date, out dateObj);

					var row = new LogRow();
					row.Revision = parts[0];
					row.CommitSHA = parts[1];
					// Parents and tags are space-separated lists. An empty field splits into a
					// single empty string, so a commit with no tags still gets one label with an
					// empty name.
					row.Parents = parts[2].Split(' ');
					row.Date = dateObj;
					row.Branch = parts[4];
					row.Author = row.Committer = parts[5];
					row.MessageFirstLine = parts[6];
					row.IsEnabled = true;
					var tags = parts[7].Split(' ');
					row.Labels =
						tags.Select(l => new LogLabel(l, LabelType.Tag, row.Revision, row.CommitSHA)).ToArray();
					ret.Add(row);
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns three or more processes to run in order: update to revision, a commit with
		/// --close-branch and the message `Closed branch &lt;name&gt;`, then update to
		/// returnToRevision.
		/// </summary>
		public IEnumerable<IRepoProcess> GetCloseBranchProcesses(string path, string branch, string revision, string returnToRevision)
		{
			var ret = new List<IRepoProcess>(3);

			// might be on lower branch
			ret.AddRange(GetUpdateProcesses(path, revision, true));
			var args = GetDefaultExeArgs(path, "commit");
			args.Add("--close-branch");
			args.Add("-m");
			args.Add($"Closed branch {branch}");
			ret.Add(RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetCloseBranchProcesses"));
			// may have not been fast-forward merge, which can lead to head being on side branch
			ret.AddRange(GetUpdateProcesses(path, returnToRevision, true));

			return ret;
		}

		/// <summary>
		/// `hg branch -C` resets the working directory's branch name to the branch of its parent.
		/// </summary>
		public IRepoProcess GetResetBranchProcess(string path)
		{
			var args = GetDefaultExeArgs(path, "branch");
			args.Add("-C");

			return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetResetBranchProcess");
		}

		/// <summary>
		/// With --keep, strip removes the commit but leaves the working directory files unchanged.
		/// </summary>
		public IRepoProcess GetStripProcess(string path, string commit, bool keepWorkingCopy)
		{
			var args = GetDefaultExeArgs(path, "strip");
			if (keepWorkingCopy) args.Add("--keep");
			args.Add(commit);

			return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetStripProcess");
		}

		/// <summary>
		/// Writes the output of `hg diff --git` for the sanitized paths into filename through a
		/// file-output process.
		/// </summary>
		public IRepoProcess GetCreatePatchProcess(string path, IEnumerable<string> files, string filename)
		{
			var args = GetDefaultExeArgs(path, "diff");
			args.Add("--git");

			args.AddRange(SanitizeFilePaths(files));

			return RepoProcessFactory.CreateFileOutputRepoProcess(ExePath, path, args, CustomEnvironment, filename, "GetCreatePatchProcess");
		}

		/// <summary>
		/// Only filesInTree reaches the diff; Mercurial keeps no separate index.
		/// </summary>
		public IEnumerable<IRepoProcess> GetCreatePatchProcesses(string path, IEnumerable<string> filesInIndex, IEnumerable<string> filesInTree, string filename)
		{
			return new List<IRepoProcess> { GetCreatePatchProcess(path, filesInTree, filename) };
		}

		/// <summary>
		/// Builds one `hg export --git -o` process for the given commits. With filePerCommit,
		/// Mercurial replaces %n with each changeset's sequence number, which is inserted before
		/// the extension returned by GetFileExtension, or appended when there is no extension.
		/// </summary>
		public IEnumerable<IRepoProcess> GetCreatePatchProcesses(string path, IEnumerable<string> commits, string filename, bool filePerCommit)
		{
			var args = GetDefaultExeArgs(path, "export");
			args.Add("--git");
			args.Add("-o");
			if (filePerCommit)
			{
				/* http://mercurial.selenic.com/wiki/CommandExpansion, subsection 'Export'
				 * '%n' is the sequence number for the export (starting at 1) */
				var ext = FileHelper.GetFileExtension(filename);
				var namewithnoext = !string.IsNullOrEmpty(ext) ? filename.Substring(0,filename.Length-ext.Length) : filename;
				if(!string.IsNullOrEmpty(ext))
					args.Add($"{namewithnoext}%n{ext}");
				else
					args.Add($"{namewithnoext}%n");
			}
			else
				args.Add(filename);
			args.AddRange(commits);
			// The plain filename is deleted when the process is built, not when it runs; in
			// per-commit mode that name differs from the numbered files that export writes.
			var repoProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetCreatePatchProcesses");

			/* The patch command won't override the patch if it already exists, so delete it first */
			FileHelper.DeleteFile(filename);

			return new List<IRepoProcess> { repoProcess };
		}

		/// <summary>
		/// Builds `hg import`: any mode other than ApplyAsCommit adds --no-commit, and
		/// -p&lt;stripLevel&gt; drops that many leading path components (1 for a/ and b/ prefixes).
		/// --base is added only for a non-blank basePath, and -f skips the check for uncommitted
		/// changes.
		/// </summary>
		public IRepoProcess GetApplyPatchProcess(string path, string file, string basePath, int stripLevel, PatchMode applyMode, bool dryRun)
		{
			var args = GetDefaultExeArgs(path, "import");
			if (applyMode != PatchMode.ApplyAsCommit)
				args.Add("--no-commit");
			args.Add($"-p{stripLevel}");
			if (!string.IsNullOrWhiteSpace(basePath))
			{
				args.Add("--base");
				args.Add(basePath);
			}
			args.Add("-f");
			args.Add(file);

			return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetApplyPatchProcess");
		}

		/// <summary>
		/// Branch-tracking, rename, reset, tag-detail, submodule, subtree and interactive-rebase
		/// members return empty collections or null, so callers must accept null processes.
		/// </summary>
		public IEnumerable<string> GetRemoteBranches(string path)
		{
			return new List<string>();
		}

		public Dictionary<string, TrackingBranchInfo> GetTrackingBranchesForPull(string path)
		{
			return new Dictionary<string, TrackingBranchInfo>();
		}

		public Dictionary<string, AheadBehind> GetBranchesWithCommitsAheadBehind(string path)
		{
			return new Dictionary<string, AheadBehind>();
		}

		public string DetachedBranchText => null;

		public bool IsRebaseEditCommitInProgress(string p)
		{
			return false;
		}

		public IRepoProcess GetSetTrackingBranchProcess(string p, string localBranch, string remoteBranch)
		{
			return null;
		}

		public IRepoProcess GetRenameBranchProcess(string p1, string p2, string p3)
		{
			return null;
		}

		public IRepoProcess GetDeleteLocalBranchesProcess(string p, List<string> branchesList, bool forceDelete)
		{
			return null;
		}


		public IRepoProcess GetResetBranchProcess(string path, string commit, ResetMode resetMode)
		{
			return null;
		}

		public string GetTagDetails(string p, string tag)
		{
			return null;
		}

		public IRepoProcess GetRemoveTagFromRemoteProcess(string p, string remote, string tag)
		{
			return null;
		}

		public IEnumerable<IRepoProcess> GetDeleteRemoteBranchesProcesses(string p, IEnumerable<string> branchesList, bool forceDelete)
		{
			return new List<IRepoProcess>();
		}

		public IRepoProcess GetSubmoduleUpdateInitProcess(string path)
		{
			return null;
		}

		public IRepoProcess GetSubmoduleUpdateInitProcess(string path, string localpath)
		{
			return null;
		}

		public IRepoProcess GetPullSubtreeProcess(string p1, string p2, string p3, string p4, bool p5)
		{
			return null;
		}

		public IRepoProcess GetPushSubtreeProcess(string p1, string p2, string p3, string p4, bool p5)
		{
			return null;
		}

		public IRepoProcess GetInteractiveRebaseProcess(string path, string guid)
		{
			return null;
		}

		public IRepoProcess GetInteractiveRebaseProcess(string path, string sha, string _guid)
		{
			return null;
		}

		public IEnumerable<string> GetBranchesContainingCommit(string p1, string p2)
		{
			return null;
		}

		/// <summary>
		/// No terminal process is started; the method returns null.
		/// </summary>
		public Process LaunchGitBashPrompt(string path) => null;

		/// <summary>
		/// Returns true for paths containing .hgcheck, .hg/svn or .hg/wlock, or ending in
		/// hg-checklink-, and then for paths rejected by IgnoreChangesToDvcsFiles or IsPathIgnored;
		/// each ignored path is logged. The cheap substring tests run first, and the conditions
		/// short-circuit, so the helper calls run only when those tests fail.
		/// </summary>
		public bool IgnoreChangesToThisFilePath(string rootRepoPath, string filePath)
		{
			if (filePath.Contains(".hgcheck") ||
				filePath.Contains(".hg/svn") ||
				filePath.Contains(".hg/wlock") ||
				filePath.EndsWith("hg-checklink-") ||
				IgnoreChangesToDvcsFiles(rootRepoPath, filePath) ||
				IsPathIgnored(rootRepoPath, filePath))
			{
				Logger.LogDebug("Ignoring file changes to [{0}]", (object) filePath);
				return true;
			}

			return false;
		}
	}
}
