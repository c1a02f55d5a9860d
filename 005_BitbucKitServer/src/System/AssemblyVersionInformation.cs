namespace System
{
    /// <summary>
    /// These are const values, so they are copied into any code that uses them at compile time. A
    /// change only reaches assemblies that are rebuilt. The four version strings currently hold the
    /// same value and are edited separately.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        /// <summary>
        ///     Expresses the product name information.
        /// </summary>
        internal const string AssemblyProduct = "BitbuckitServer.Net";
        /// <summary>
        ///     Expresses the trademark name information.
        /// </summary>
        internal const string AssemblyTrademark = "BitbuckitServer.Net";
        /// <summary>
        /// Expresses the company name information.
        /// </summary>
        internal const string AssemblyCompany = "Atlassian";
        /// <summary>
        /// Expresses the copyright information.
        /// </summary>
        internal const string AssemblyCopyright = "Copyright   2023. Atlassian. All rights reserved.";
        /// <summary>
        ///     Expresses the assembly version.
        /// </summary>
        internal const string AssemblyVersion = "1.2.5";

        /// <summary>
        /// Identifies the version of the file. 
        /// </summary>
        internal const string AssemblyFileVersion = "1.2.5";

        /// <summary>
        ///     Identifies the informational version of the file.
        /// </summary>
        internal const string AssemblyInformationalVersion = "1.2.5";

        /// <summary>
        /// Expresses the COM visibility of the file.
        /// </summary>
        internal const bool ComVisible = false;
        #region Build Server Generated Information

        /// <summary>
        /// Provides the build identifier.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = "1.2.5";

        #endregion
    }
}
