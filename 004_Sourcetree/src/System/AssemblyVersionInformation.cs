/*
 * Holds product, version and COM settings as compile-time constants. AssemblyInfo takes the
 * assembly and file version attributes from here, and VersionText later reports the assembly
 * version.
 */
namespace System
{
    internal static class AssemblyVersionInformation
    {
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
