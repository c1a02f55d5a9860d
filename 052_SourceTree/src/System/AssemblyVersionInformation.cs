using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("")]
[assembly: AssemblyDescription("Sourcetree is a fast and friendly source control management tool for Windows and Mac. Whether taken on their own, or together, Git and Mercurial are impressive technologies. But for those of us who aren't experts in the world of version control, the terminology can be daunting. This is where Sourcetree comes to the rescue. Sourcetree gives you a Git and Mercurial GUI for Windows and Mac. It's a free Git and Mercurial client for Windows. It's a free Git and Mercurial client for Mac. Couple powerful functionality with a clean user interface and you have Sourcetree, a Git and Mercurial desktop GUI made easy.")]
[assembly: AssemblyConfiguration("debug")]
[assembly: AssemblyProduct("Sourcetree")]
[assembly: AssemblyTrademark("Sourcetree")]
[assembly: AssemblyCompany("Atlassian")]
[assembly: AssemblyCopyright("Copyright © 2026. Atlassian. All rights reserved.")]

// Assembly Culture
[assembly: AssemblyCulture("")]

// COM visibility
[assembly: ComVisible(false)]

// Assembly versioning
[assembly: AssemblyVersion("3.4.33.0")]
[assembly: AssemblyFileVersion("3.4.33.0")]


namespace System {
	/// <summary>
	/// Being const, these values are copied into each place that uses them at compile time rather
	/// than read at run time, so code built against an older value keeps that value until it is
	/// rebuilt.
	/// </summary>
	internal static class AssemblyVersionInformation {
		internal const string AssemblyProduct = "Sourcetree";
		internal const string AssemblyTrademark = "Sourcetree";
		internal const string AssemblyCompany = "Atlassian";
		internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
		internal const string AssemblyVersion = "3.4.33.0";
		internal const string AssemblyFileVersion = "3.4.33.0";
		internal const string AssemblyInformationalVersion = "3.4.33";
		internal const bool ComVisible = false;

		internal const string AssemblyMetadata_SemVer = "3.4.33";
	}
}
