using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// The exception that is thrown when the path of the sanitized object could not be found in the metadata sent
/// to the Controller.
/// </summary>
public sealed class SanitizedObjectPathException : Exception {
	/// <summary>
	/// Raised when the sanitized object path is absent from the metadata.
	/// </summary>
	public SanitizedObjectPathException(string errorMessage) : base(errorMessage) { }
}
