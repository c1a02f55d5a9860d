/*
 * Assembly-level attributes read their arguments from the internal constants below; attribute
 * arguments must be compile-time constants, hence const fields. Version strings appear four times,
 * four-part for AssemblyVersion and AssemblyFileVersion and three-part for the informational and
 * SemVer values, so a version bump must touch all four together.
 */
using System.Reflection;

[assembly: AssemblyCompany(System.AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyCopyright(System.AssemblyVersionInformation.AssemblyCopyright)]
[assembly: AssemblyTrademark(System.AssemblyVersionInformation.AssemblyTrademark)]
[assembly: AssemblyProduct(System.AssemblyVersionInformation.AssemblyProduct)]
[assembly: AssemblyVersion(System.AssemblyVersionInformation.AssemblyVersion)]
[assembly: AssemblyFileVersion(System.AssemblyVersionInformation.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(System.AssemblyVersionInformation.AssemblyInformationalVersion)]
[assembly: AssemblyMetadata("SemVer", System.AssemblyVersionInformation.AssemblyMetadata_SemVer)]

namespace System
{
    /// <summary>
    /// Declared inside namespace System, so the attributes refer to it as
    /// System.AssemblyVersionInformation; being internal, it is visible only within this assembly.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        // ReSharper disable once InconsistentNaming
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = @"Sourcetree";
        internal const string AssemblyCompany = @"Atlassian";
        internal const string AssemblyCopyright = @"Copyright © 2026. Atlassian. All rights reserved.";

        // ReSharper disable once InconsistentNaming
        internal const string AssemblyVersion = "3.4.33.0";
        // ReSharper disable once InconsistentNaming
        internal const string AssemblyFileVersion = "3.4.33.0";
        // ReSharper disable once InconsistentNaming
        internal const string AssemblyInformationalVersion = "3.4.33";

        internal const bool ComVisible = false;

        //https://github.com/GitTools/GitVersion/issues/1937#issuecomment-534979682
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
