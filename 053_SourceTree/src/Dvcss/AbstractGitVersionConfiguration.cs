/*
 * Holds the Git tool settings shared by every configuration. Subclasses supply the version
 * pattern, install folders, executable path and download address. This class derives the perl and
 * sh paths from the GNU folder and fixes the command folder, credentials category and template
 * path.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.CompilerServices;
using SourceTree.Configuration;
using SourceTree.Shared;

namespace SourceTree.Dvcss {
	public abstract class AbstractGitVersionConfiguration : IGitVersionConfiguration {
		protected IConfigurationManager ConfigurationManager {
			get;
		}

		public AbstractGitVersionConfiguration(IConfigurationManager configurationManager) {
			ConfigurationManager = configurationManager;
		}
		public abstract string CompatibilityVersion { get; }
		public abstract string DvcsFolderName { get; }

		public String ExeFolder => CmdFolder;

		/// <summary>
		/// Null or blank input is rejected; otherwise CompatibilityVersion is a regular expression
		/// matched anywhere in the string, so pattern "2.1" also accepts "2.10.0" unless anchored.
		/// </summary>
		public bool IsCompatible(string versionString) {
			if (String.IsNullOrWhiteSpace(versionString)) return false;
			return Regex.IsMatch( versionString, CompatibilityVersion );
		}

		public abstract string ExePath { get; }

		public string PerlPath => Path.Combine(WindowsGnuExeFolder, "perl.exe");

		public string ShPath => Path.Combine(WindowsGnuExeFolder, "sh.exe");

		public string CmdFolder => "cmd";

		public abstract Uri DownloadUrl { get; }

		/// <summary>
		/// The base yields one relative path; subclasses may override to list others.
		/// </summary>
		public virtual IEnumerable<string> KnownTemplateDirectoryPaths {
			get {
				yield return @"share\git-core\templates";
			}
		}

		public abstract string CommandPrompt { get; }

		public string CredentialsCategory => "git";

		/// <summary>
		/// The url is ignored, so one host and user share a key across URLs.
		/// </summary>
		public string GetCredentialsKey(string hostname, string username, string url) {
			return AuthenticationHelper.MakeHostUserPasswordKey(hostname, username);
		}

		public abstract string WindowsGnuExeFolder { get; }

		public abstract string GnuExe32BitFolder { get; }

		public abstract string GnuExe64BitFolder { get; }
	}
}
