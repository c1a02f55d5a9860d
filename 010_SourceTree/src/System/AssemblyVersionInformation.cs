/*
 * Keeps a version string as a compile-time constant, visible only within this assembly.
 */
namespace System
{
    internal static class AssemblyVersionInformation
    {
        /// <summary>
        /// Being const, this value is copied into each call site that reads it when that code
        /// compiles.
        /// </summary>
        internal const string Version = "1.10.24.1";
    }
}
