namespace System {
    internal static class AssemblyVersionInformation {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2019. Atlassian. All rights reserved.";
        /// <summary>
        /// The assembly and file versions use four dotted parts, while the informational and SemVer
        /// values below keep only three.
        /// </summary>
        internal const string AssemblyVersion = "3.1.2.3027";
        internal const string AssemblyFileVersion = "3.1.2.3027";
        internal const string AssemblyInformationalVersion = "3.1.2";
        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "3.1.2";
    }
}
