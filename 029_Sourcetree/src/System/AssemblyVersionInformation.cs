using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes.

[assembly: AssemblyConfiguration ( "" )]
[assembly: AssemblyProduct ( System.AssemblyVersionInformation.AssemblyProduct )]
[assembly: AssemblyTrademark ( System.AssemblyVersionInformation.AssemblyTrademark )]
[assembly: AssemblyCompany ( System.AssemblyVersionInformation.AssemblyCompany )]
[assembly: AssemblyCopyright ( System.AssemblyVersionInformation.AssemblyCopyright )]

[assembly: ComVisible ( System.AssemblyVersionInformation.ComVisible )]

[assembly: AssemblyVersion ( System.AssemblyVersionInformation.AssemblyVersion )]
[assembly: AssemblyFileVersion ( System.AssemblyVersionInformation.AssemblyFileVersion )]
[assembly: AssemblyInformationalVersion ( System.AssemblyVersionInformation.AssemblyInformationalVersion )]
[assembly: AssemblyMetadata( "AssemblySemVer", System.AssemblyVersionInformation.AssemblyMetadata_SemVer)]

namespace System
{
    /// <summary>
    /// Assembly version information
    /// </summary>
    static class AssemblyVersionInformation
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, which is why these are const fields
        /// and not static readonly ones.
        /// </summary>
        internal const string AssemblyProduct = "Sourcetree";
        internal const string AssemblyTrademark = "Sourcetree";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
        /// <summary>
        /// Four parts, major.minor.build.revision: the runtime uses AssemblyVersion when binding to
        /// this assembly, while AssemblyFileVersion is the version Windows shows for the file.
        /// </summary>
        internal const string AssemblyVersion = "3.4.33.0";
        internal const string AssemblyFileVersion = "3.4.33.0";
        /// <summary>
        /// The informational and SemVer values have three parts, dropping the revision part that
        /// the two versions above end in.
        /// </summary>
        internal const string AssemblyInformationalVersion = "3.4.33";
        /// <summary>
        /// With false, the assembly's types stay hidden from COM unless a type opts in with its own
        /// ComVisible attribute.
        /// </summary>
        internal const bool ComVisible = false;
        /// <summary>
        /// Becomes the value of the AssemblyMetadata entry keyed AssemblySemVer.
        /// </summary>
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
