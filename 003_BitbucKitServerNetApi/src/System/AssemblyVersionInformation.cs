using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("BitbucKitServer.Net.Api")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Atlassian")]
[assembly: AssemblyProduct("BitbuckitServer.Net")]
[assembly: AssemblyCopyright("Copyright   2023. Atlassian. All rights reserved.")]
[assembly: AssemblyTrademark("BitbuckitServer.Net")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("b3b854ba-1fdb-493c-ab77-415787ff7c0a")]

[assembly: AssemblyVersion("1.2.4")]
[assembly: AssemblyFileVersion("1.2.4")]
[assembly: AssemblyInformationalVersion("1.2.4")]
[assembly: AssemblyMetadata("SemVer", "1.2.4")]

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyProduct = "BitbuckitServer.Net";
        internal const string AssemblyTrademark = "BitbuckitServer.Net";
        internal const string AssemblyCompany = "Atlassian";
        internal const string AssemblyCopyright = "Copyright   2023. Atlassian. All rights reserved.";
        internal const string AssemblyVersion = "1.2.4";
        internal const string AssemblyFileVersion = "1.2.4";
        internal const string AssemblyInformationalVersion = "1.2.4";
        internal const bool ComVisible = false;
        internal const string AssemblyMetadata_SemVer = "1.2.4";
    }
}
