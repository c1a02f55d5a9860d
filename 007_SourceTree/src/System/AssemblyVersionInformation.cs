using System.Reflection;

[assembly:AssemblyVersion("3.4.33.0")]
[assembly:AssemblyFileVersion("3.4.33.0")]

namespace System
{
	internal static class AssemblyVersionInformation
	{
		internal const string AssemblyProduct = "Sourcetree";
		internal const string AssemblyTrademark = "Sourcetree";
		internal const string AssemblyCompany = "Atlassian";
		internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
		/// <summary>
		/// These version constants repeat the attribute values above, so updating one without the
		/// other makes them disagree.
		/// </summary>
		internal const string AssemblyVersion = "3.4.33.0";
		internal const string AssemblyFileVersion = "3.4.33.0";
		internal const string AssemblyInformationalVersion = "3.4.33";
		internal const bool ComVisible = false;
		internal const string AssemblyMetadata_SemVer = "3.4.33";
	}
}
