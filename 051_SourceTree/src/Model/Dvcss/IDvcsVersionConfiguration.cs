/*
 * One DVCS version: its exe location, download URL, prompt, credentials category and key, and a
 * version-string compatibility check.
 */
using System;

namespace SourceTree.Model.Dvcss;

public interface IDvcsVersionConfiguration
{
	string CompatibilityVersion { get; }

	string DvcsFolderName { get; }

	string ExeFolder { get; }
	string ExePath { get; }

	Uri DownloadUrl { get; }

	string CommandPrompt { get; }
	string CredentialsCategory { get; }

	bool IsCompatible(string versionString);

	string GetCredentialsKey(string hostname, string username, string url);
}
