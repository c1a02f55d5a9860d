// Stand-in for Atlassian.Utilities, which is not served: the marker attribute that flags a type
// as experimental API; it carries no behaviour.
using System;

namespace Atlassian.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ExperimentalApiAttribute : Attribute
    {
    }
}
