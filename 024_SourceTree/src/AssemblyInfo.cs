using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

// Information about this assembly is defined by the following attributes.
[assembly: AssemblyTitle("SourceTree.Api.Analytics")]

// Prevents "ComVisible for Assemblies" warning in Visual Studio
[assembly: ComVisible(false)]

[assembly: NeutralResourcesLanguage("en")]
