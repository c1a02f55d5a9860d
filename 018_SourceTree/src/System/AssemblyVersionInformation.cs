namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2020. Atlassian. All rights reserved.";

        /// <summary>
        /// AssemblyVersion and AssemblyFileVersion carry the same four-part number.
        /// </summary>
        internal const string AssemblyVersion = "3.3.8.3848";
        internal const string AssemblyFileVersion = "3.3.8.3848";
        /// <summary>
        /// The informational version and SemVer keep only the first three parts, 3.3.8.
        /// </summary>
        internal const string AssemblyInformationalVersion = "3.3.8";

        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "3.3.8";
    }
}
