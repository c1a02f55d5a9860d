namespace System
{
	/// <summary>
	/// These constants must stay compile-time literals so they can be used in assembly attributes.
	/// </summary>
	internal static class AssemblyVersionInformation
	{
		internal const string AssemblyProduct = "Sourcetree";
		internal const string AssemblyTrademark = "Sourcetree";
		internal const string AssemblyCompany = "Atlassian";
		internal const string AssemblyCopyright = "Copyright © 2019. Atlassian. All rights reserved.";
		internal const string AssemblyVersion = "3.2.6.3544";
		internal const string AssemblyFileVersion = "3.2.6.3544";
		internal const string AssemblyInformationalVersion = "3.2.6";
		internal const Boolean ComVisible = false;
		internal const String AssemblyMetadata_SemVer = "3.2.6";
	}
}
