internal sealed class ThisAssembly
{
    internal const string AssemblyCopyright = "Copyright © 2018. All rights reserved.";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyVersion = "1.1.0.0";
    internal const string AssemblyFileVersion = "1.1.0.0";
    internal const string AssemblyInformationalVersion = "1.0.0.0";

    private ThisAssembly()
    {
    }
}
