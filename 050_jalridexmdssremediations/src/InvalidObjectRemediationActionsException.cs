using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents an error thrown when an object message has an invalid remediation action determined by Metadefender.
/// </summary>
public sealed class InvalidObjectRemediationActionsException: Exception {
	/// <summary>
	/// Initializes a new instance of the
	/// <see cref="jalridex.mdss.remediations.InvalidObjectRemediationActionsException" /> class.
	/// </summary>
	/// <param name="message">The error message.</param>
	public InvalidObjectRemediationActionsException(string message) : base(message) { }
}
