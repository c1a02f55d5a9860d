using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Security;

[assembly: ComVisible(false)]

[assembly: AssemblyProduct("Sourcetree")]
[assembly: AssemblyTrademark("Sourcetree")]
[assembly: AssemblyCompany("Atlassian")]
[assembly: AssemblyCopyright("Copyright © 2020. Atlassian. All rights reserved.")]
[assembly: AssemblyVersion("3.3.8.3848")]
[assembly: AssemblyFileVersion("3.3.8.3848")]
[assembly: AssemblyInformationalVersion("3.3.8")]
[assembly: AssemblyMetadata("SemVer", "3.3.8")]

namespace System 
{
	internal static class AssemblyVersionInformation 
	{
		internal const string AssemblyProduct = "Sourcetree";
		internal const string AssemblyTrademark = "Sourcetree";
		internal const string AssemblyCompany = "Atlassian";
		internal const string AssemblyCopyright = "Copyright © 2020. Atlassian. All rights reserved.";
		internal const string AssemblyVersion = "3.3.8.3848";
		internal const string AssemblyFileVersion = "3.3.8.3848";
		internal const string AssemblyInformationalVersion = "3.3.8";
		internal const Boolean ComVisible = false;
		internal const string AssemblyMetadata_SemVer = "3.3.8";
	}
}
