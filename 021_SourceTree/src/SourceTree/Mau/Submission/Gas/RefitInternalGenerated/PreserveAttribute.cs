/*
 * Declares an internal, sealed marker attribute allowed on types, constructors, methods,
 * properties, fields, events and delegates, carrying two public boolean flags and excluded from
 * code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SourceTree.Mau.Submission.Gas.RefitInternalGenerated
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [ExcludeFromCodeCoverage]
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
