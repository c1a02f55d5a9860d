/*
 * Keeps assembly metadata as compile-time constants in one internal class, so attributes elsewhere
 * can share the same product and version strings.
 */
using System.Reflection;

namespace System
{
   internal static class AssemblyVersionInformation
   {
      internal const string AssemblyProduct = "Sourcetree";
      internal const string AssemblyTrademark = "Sourcetree";
      internal const string AssemblyCompany = "Atlassian";
      internal const string AssemblyCopyright = "Copyright © 2020. Atlassian. All rights reserved.";
      internal const string AssemblyVersion = "3.3.8.3848";
      internal const string AssemblyFileVersion = "3.3.8.3848";
      /// <summary>
      /// These two values carry the three-part form of the four-part version strings above.
      /// </summary>
      internal const string AssemblyInformationalVersion = "3.3.8";
      internal const bool ComVisible = false;
      internal const string AssemblyMetadata_SemVer = "3.3.8";
   }
}
