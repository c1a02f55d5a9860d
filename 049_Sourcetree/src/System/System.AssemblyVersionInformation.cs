namespace System
{
    /// <summary>
    /// Version constants; AssemblyVersion adds a build number to the semantic version 3.3.8.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Example Vendor";
        internal const string AssemblyCopyright = "Copyright © 2020. Example Vendor. All rights reserved.";
        internal const string AssemblyVersion = "3.3.8.3848";
        internal const string AssemblyFileVersion = "3.3.8.3848";
        internal const string AssemblyInformationalVersion = "3.3.8";
        internal const bool ComVisible = false;

        /// <summary>
        /// Kept equal to AssemblyInformationalVersion.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = "3.3.8";
    }
}
