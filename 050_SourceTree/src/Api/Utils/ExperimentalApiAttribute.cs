using System;

namespace SourceTree.Api.Utils
{
    /// <summary>
    /// Marks a contract as experimental: its members may change without notice.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ExperimentalApiAttribute : Attribute
    {
    }
}
