namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
        /// <summary>
        /// The assembly and file versions have four parts, while the informational and SemVer
        /// values drop the fourth.
        /// </summary>
        internal const string AssemblyVersion = "3.4.33.0";
        internal const string AssemblyFileVersion = "3.4.33.0";
        internal const string AssemblyInformationalVersion = "3.4.33";
        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
