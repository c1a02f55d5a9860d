using System;

[assembly: CLSCompliant(true)]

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
        internal const bool ComVisible = false;

        /// <summary>
        /// Matches the informational version, not the four-part assembly version.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = "3.3.8";
    }
}
