namespace System
{

#region AssemblyVersionInformation
/// <summary>
/// Availability to access assembly version informations
/// </summary>
		
static internal class AssemblyVersionInformation
{
#region Assembly Product
/// <summary>
/// Gets the Assembly's product
/// </summary>
internal const string AssemblyProduct = "Sourcetree";
#endregion

#region Assembly Trademark
/// <summary>
/// Gets the Assembly's trademark
/// </summary>
internal const string AssemblyTrademark = "Sourcetree";
#endregion

#region Assembly Company
/// <summary>
/// Gets the Assembly's company
/// </summary>
internal const string AssemblyCompany = "Atlassian";
#endregion

#region Assembly Copyright
/// <summary>
/// Gets the Assembly's copyright
/// </summary>
internal const string AssemblyCopyright = "Copyright © 2026. Atlassian. All rights reserved.";
#endregion


#region Assembly Version
/// <summary>
/// Gets the assembly version
/// </summary>
internal const string AssemblyVersion = "3.4.33.0";
#endregion

#region Assembly File Version
/// <summary>
/// Gets the file version
/// </summary>
internal const string AssemblyFileVersion = "3.4.33.0";
#endregion

#region Assembly Informational Version

/// <summary>
/// Gets the informational version (SemVer)
/// </summary>
internal const string AssemblyInformationalVersion = "3.4.33";

#endregion

#region COM related

/// <summary>
/// Gets a value indicating whether the assembly is visible from COM.
/// </summary>
internal const bool ComVisible = false;

#endregion

/// <summary>
/// Gets the SemVer version
/// </summary>
internal const string AssemblyMetadata_SemVer = "3.4.33";
}
#endregion
}
