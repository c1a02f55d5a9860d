using System.Reflection;
using System.Runtime.InteropServices;

[assembly: ComVisible(false)]

[assembly: AssemblyCompany(System.AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyProduct(System.AssemblyVersionInformation.AssemblyProduct)]
[assembly: AssemblyTrademark(System.AssemblyVersionInformation.AssemblyTrademark)]
[assembly: AssemblyCopyright(System.AssemblyVersionInformation.AssemblyCopyright)]
[assembly: AssemblyVersion(System.AssemblyVersionInformation.AssemblyVersion)]
[assembly: AssemblyFileVersion(System.AssemblyVersionInformation.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(System.AssemblyVersionInformation.AssemblyInformationalVersion)]
[assembly: AssemblyMetadata("SemVer", System.AssemblyVersionInformation.AssemblyMetadata_SemVer)]
