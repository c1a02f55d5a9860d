#pragma warning disable 1591
#pragma warning disable 1573

namespace RefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// These are public fields, so they can be set by name where the attribute is applied, as
        /// in [Preserve(AllMembers = true)].
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}

#pragma warning restore 1591
