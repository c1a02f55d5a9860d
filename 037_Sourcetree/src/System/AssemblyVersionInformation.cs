/*
 * Product, company and version strings kept as compile-time constants in one place; the file
 * version is the same as the assembly version.
 */
namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2021. Atlassian. All rights reserved.";
        internal const string AssemblyVersion = "3.4.7" + ".0";
        internal const string AssemblyFileVersion = AssemblyVersion;
        internal const string AssemblyInformationalVersion = "3.4.7";
        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "3.4.7";
    }
}
