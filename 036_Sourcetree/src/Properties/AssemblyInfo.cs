using System;
using System.Reflection;

[assembly: AssemblyProduct(AssemblyVersionInformation.AssemblyProduct)]
[assembly: AssemblyCompany(AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyCopyright(AssemblyVersionInformation.AssemblyCopyright)]
[assembly: AssemblyVersion(AssemblyVersionInformation.AssemblyVersion)]
[assembly: AssemblyFileVersion(AssemblyVersionInformation.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyVersionInformation.AssemblyInformationalVersion)]
