/*
 * Groups assembly metadata as internal compile-time constants, which can be used as attribute
 * arguments because attributes accept only constant values.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "BitbucKit.Net";
        internal const string AssemblyTrademark = "BitbucKit.Net";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2016. Atlassian. All rights reserved.";
        /// <summary>
        /// The assembly and file versions use four parts, while the informational and SemVer
        /// strings use three.
        /// </summary>
        internal const string AssemblyVersion = "1.5.0.0";
        internal const string AssemblyFileVersion = "1.5.0.0";
        internal const string AssemblyInformationalVersion = "1.5.0";
        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "1.5.0";
    }
}
