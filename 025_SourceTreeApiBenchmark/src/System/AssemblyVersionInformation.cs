using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyProduct("Sourcetree")]
[assembly: AssemblyTrademark("Sourcetree")]
[assembly: AssemblyCompany("Atlassian")]
[assembly: AssemblyCopyright("Copyright © 2026. Atlassian. All rights reserved.")]

[assembly: AssemblyVersion("3.4.33.0")]
[assembly: AssemblyFileVersion("3.4.33.0")]
[assembly: AssemblyInformationalVersion("3.4.33")]
[assembly: ComVisible(false)]

namespace System
{
    /// <summary>
    /// The constants mirror the assembly attributes above so code can use them where a compile-time
    /// constant is required. Changing a version means editing both places.
    /// </summary>
    static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
        internal const string AssemblyVersion = "3.4.33.0";
        internal const string AssemblyFileVersion = "3.4.33.0";
        internal const string AssemblyInformationalVersion = "3.4.33";
        internal const bool ComVisible = false;
        /// <summary>
        /// Matches AssemblyInformationalVersion.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
