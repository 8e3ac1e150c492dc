using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents an error thrown when a certain object cannot be found given its identifier.
/// </summary>
public sealed class ObjectIdentityNotFoundException : Exception {
	/// <summary>
	/// Only a message is kept; the identifier that was not found must be put into that text.
	/// </summary>
	public ObjectIdentityNotFoundException(string errorMessage) : base(errorMessage) { }
}
