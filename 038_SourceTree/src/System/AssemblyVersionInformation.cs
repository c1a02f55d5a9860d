namespace System
{
    using System.Reflection;

    /// <summary>
    /// This class exposes the build version so it's not hard-coded in multiple places
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        #region Constant declarations

        internal const string AssemblyProduct = "Sourcetree";

        internal const string AssemblyTrademark = "Sourcetree";

        internal const string AssemblyCompany = "Example Software";

        internal const string AssemblyCopyright = "Copyright © 2026. Example Software. All rights reserved.";

        /// <summary>
        /// AssemblyVersion and AssemblyFileVersion use the four-part major.minor.build.revision
        /// form. The informational and SemVer values drop the revision.
        /// </summary>
        internal const string AssemblyVersion = "3.4.33.0";

        internal const string AssemblyFileVersion = "3.4.33.0";

        internal const string AssemblyInformationalVersion = "3.4.33";

        internal const bool ComVisible = false;

        internal const string AssemblyMetadata_SemVer = "3.4.33";

        #endregion
    }
}
