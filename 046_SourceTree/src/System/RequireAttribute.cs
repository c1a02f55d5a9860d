/*
 * An attribute with no members that may mark only parameters.
 */
namespace System
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RequireAttribute : Attribute
    {
    }
}
