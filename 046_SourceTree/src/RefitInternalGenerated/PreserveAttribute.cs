namespace RefitInternalGenerated
{
	/// <summary>
	/// Marker attribute with no behaviour of its own; it carries only the two flags below, and any
	/// effect depends on a tool that reads it.
	/// </summary>
	[System.AttributeUsage (System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Delegate)]
	internal sealed class PreserveAttribute : global::System.Attribute {
		//
		// Summary:
		//     Whether to preserve all members (constructors, fields, methods, properties, events).
		public bool AllMembers;
		//
		// Summary:
		//     Whether to preserve the conditional portion of the linker instructions.
		public bool Conditional;
	}
}
