using System;

namespace System {
	static class AssemblyVersionInformation {
		internal const String AssemblyProduct = "Sourcetree";
		internal const String AssemblyTrademark = "Sourcetree";
		internal const String AssemblyCompany = "Atlassian";
		internal const String AssemblyCopyright = "Copyright © 2019. Atlassian. All rights reserved.";
		/// <summary>
		/// The assembly and file versions have four parts, while the informational and SemVer
		/// values keep only the first three.
		/// </summary>
		internal const String AssemblyVersion = "3.2.6.3544";
		internal const String AssemblyFileVersion = "3.2.6.3544";
		internal const String AssemblyInformationalVersion = "3.2.6";
		internal const Boolean ComVisible = false;
		internal const String AssemblyMetadata_SemVer = "3.2.6";
	}
}
