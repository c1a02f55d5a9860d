using System.Reflection;
using System.Runtime.InteropServices;

#pragma warning disable CS7035 // We really don't care if AssemblyVersion and AssemblyFileVersion are compatible with SemVer
namespace System
{
  internal static class AssemblyVersionInformation
  {
    internal const string AssemblyProduct = "Sourcetree";
    internal const string AssemblyTrademark = "Sourcetree";
    internal const string AssemblyCompany = "Atlassian";
    internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
    internal const string AssemblyVersion = "3.4.33.0";
    internal const string AssemblyFileVersion = "3.4.33.0";
    /// <summary>
    /// Built by concatenation yet still a constant, since const strings may be joined at compile
    /// time.
    /// </summary>
    internal const string AssemblyInformationalVersion = "3.4." + "33";
    internal const bool ComVisible = false;
    internal const string AssemblyMetadata_SemVer = "3.4." + "33";
  }
}
#pragma warning restore CS7035
