using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace System
{
    internal static class AssemblyVersionInformation
    {
        /// <summary>
        /// Because these are const, their values are copied into any code that references them when
        /// that code is compiled.
        /// </summary>
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
        /// <summary>
        /// The assembly and file versions use four-part numbers, while the informational and SemVer
        /// strings use three.
        /// </summary>
        internal const string AssemblyVersion = "3.4.33.0";
        internal const string AssemblyFileVersion = "3.4.33.0";
        internal const string AssemblyInformationalVersion = "3.4.33";
        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
