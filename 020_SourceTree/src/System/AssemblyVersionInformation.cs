using System;
using System.Reflection;

namespace System
{
    /// <summary>
    /// The four-part and three-part version values here carry the same numbers and are meant to
    /// stay in step.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
		internal const String AssemblyProduct = "Sourcetree";
		internal const String AssemblyTrademark = "Sourcetree";
		internal const String AssemblyCompany = "Atlassian";
		internal const String AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
		internal const String AssemblyVersion = "3.4.33.0";
		internal const String AssemblyFileVersion = "3.4.33.0";
		internal const String AssemblyInformationalVersion = "3.4.33";
		internal const Boolean ComVisible = false;
		internal const String AssemblyMetadata_SemVer = "3.4.33";
    }
}
