// ================================================
// This is a GENERATED file! DO NOT EDIT BY HAND!
// ================================================

using System.Reflection;
using System.Runtime.InteropServices;

namespace System {
    internal static class AssemblyVersionInformation {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";

        internal const string AssemblyCopyright = @"Copyright © 2026. Atlassian. All rights reserved.";
        internal const bool ComVisible = false;

        //The following information is displayed by Windows Explorer if Details for a file is requested and the given entry exists.
        internal const string AssemblyVersion = "3.4.33.0";
        internal const string AssemblyFileVersion = "3.4.33.0";
        internal const string AssemblyInformationalVersion = "3.4.33";

        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
