using System.Reflection;
using System.Runtime.InteropServices;

namespace System
{
    /// <content>
    /// Assembly version information.
    /// </content>
    internal static class AssemblyVersionInformation
    {
        /// <summary>The Product part of the version information.</summary>
        internal const string AssemblyProduct = "Sourcetree";
        /// <summary>The Trademark part of the version information.</summary>
        internal const string AssemblyTrademark = "Sourcetree";
        /// <summary>The Company part of the version information.</summary>
        internal const string AssemblyCompany = "Atlassian";

        /// <summary>The Copyright part of the version information.</summary>
        internal const string AssemblyCopyright = "Copyright © " + "2026" + ". Atlassian. All rights reserved.";

        /// <summary>The version part of the version information.</summary>
        internal const string AssemblyVersion = "3.4.33.0";
        /// <summary>The file version part of the version information.</summary>
        internal const string AssemblyFileVersion = "3.4.33.0";

        /// <summary>The informational version part of the version information.</summary>
        internal const string AssemblyInformationalVersion = AssemblyMetadata_SemVer;

        /// <summary>The value for ComVisible.</summary>
        internal const bool ComVisible = false;
        /// <summary>Semantic version for NuGet/npm package versioning.</summary>
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
