using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany(AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyCopyright(AssemblyVersionInformation.AssemblyCopyright)]
[assembly: AssemblyTrademark(AssemblyVersionInformation.AssemblyTrademark)]
[assembly: AssemblyProduct(AssemblyVersionInformation.AssemblyProduct)]
[assembly: AssemblyVersion(AssemblyVersionInformation.AssemblyVersion)]
[assembly: AssemblyFileVersion(AssemblyVersionInformation.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyVersionInformation.AssemblyInformationalVersion)]
[assembly: AssemblyMetadata("SemVer", AssemblyVersionInformation.AssemblyMetadata_SemVer)]

namespace System
{
    /// <summary>
    ///     This generates an auto-generated metadata file for all projects that wish to reference it.
    ///
    ///     You must add this to the root project:
    /// 
    ///         <PropertyGroup>
    ///             <GenerateAssemblyVersionInformation>true</GenerateAssemblyVersionInformation>
    ///         </PropertyGroup>
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct       = "Sourcetree";
        internal const string AssemblyTrademark     = "Sourcetree";
        internal const string AssemblyCompany       = "Atlassian";
        internal const string AssemblyCopyright     = "Copyright © 2026. Atlassian. All rights reserved.";
        /// <summary>
        /// AssemblyVersion is the four-part identity the runtime uses when binding references;
        /// AssemblyFileVersion is the Win32 file version shown in file properties.
        /// </summary>
        internal const string AssemblyVersion       = "3.4.33.0";
        internal const string AssemblyFileVersion   = "3.4.33.0";
        /// <summary>
        /// The informational and SemVer values use three parts, unlike the four-part assembly and
        /// file versions above.
        /// </summary>
        internal const string AssemblyInformationalVersion = "3.4.33";
        internal const bool   ComVisible = false;
        /// <summary>
        /// Written under the "SemVer" key by the AssemblyMetadata attribute at the top.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
