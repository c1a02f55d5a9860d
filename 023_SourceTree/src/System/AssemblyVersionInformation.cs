using System.Reflection;

namespace System;

internal static class AssemblyVersionInformation
{
    internal const string AssemblyProduct = "Sourcetree";
    internal const string AssemblyTrademark = "Sourcetree";
    internal const string AssemblyCompany = "Atlassian";
    internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
    /// <summary>
    /// Defined by reference to the file version so the two cannot differ; C# allows a const to
    /// refer to one declared later.
    /// </summary>
    internal const string AssemblyVersion = AssemblyFileVersion;
    internal const string AssemblyFileVersion = "3.4.33.0";
    internal const string AssemblyInformationalVersion = "3.4.33";
    internal const bool ComVisible = false;
    internal const string AssemblyMetadata_SemVer = "3.4.33";
}
