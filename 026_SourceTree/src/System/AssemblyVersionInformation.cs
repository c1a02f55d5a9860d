namespace System
{
    using System.Reflection;
    using System.Runtime.InteropServices;

    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
        internal const string AssemblyVersion = "3.4.33.0";
        /// <summary>
        /// The file version reuses AssemblyVersion, so the two always match.
        /// </summary>
        internal const string AssemblyFileVersion = AssemblyVersion;
        internal const string AssemblyInformationalVersion = "3.4.33";
        internal const bool ComVisible = false;
        /// <summary>
        /// The SemVer metadata mirrors the three-part informational version.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = AssemblyInformationalVersion;
    }
}
