using System.Runtime.InteropServices;

namespace System
{
    /// <summary>
    /// The class is internal and static, so only this assembly can read these values. Because they
    /// are const, their values are copied into each use at compile time, and an edit here takes
    /// effect only after rebuilding the code that uses them.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        // See http://msdn.microsoft.com/library/system.reflection.assemblyproductattribute.aspx
        internal const string AssemblyProduct = "Sourcetree";
        // See http://msdn.microsoft.com/library/system.reflection.assemblytrademarkattribute.aspx
        internal const string AssemblyTrademark = "Sourcetree";
        // See http://msdn.microsoft.com/library/system.reflection.assemblycompanyattribute.aspx
        internal const string AssemblyCompany = "Atlassian";
        // See http://msdn.microsoft.com/library/system.reflection.assemblycopyrightattribute.aspx
        internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
        // See http://msdn.microsoft.com/library/system.reflection.assemblyversionattribute.aspx
#pragma warning disable MSB3277
        internal const string AssemblyVersion = "3.4.33.0";
#pragma warning restore MSB3277
        // See http://msdn.microsoft.com/library/system.reflection.assemblyfileversionattribute.aspx
        internal const string AssemblyFileVersion = "3.4.33.0";
        // See http://msdn.microsoft.com/library/system.reflection.assemblyinformationalversionattribute.aspx
        internal const string AssemblyInformationalVersion = "3.4.33";
        // See  http://msdn.microsoft.com/en-us/library/system.runtime.interopservices.comvisibleattribute.aspx
        internal const bool ComVisible = false;

        // Assembly Metadata
        internal const string AssemblyMetadata_SemVer = "3.4.33";
    }
}
