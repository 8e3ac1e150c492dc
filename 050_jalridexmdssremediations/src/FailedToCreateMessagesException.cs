using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents an error that is thrown when the creation of messages required for a specific remediation action failed.
/// </summary>
public sealed class FailedToCreateMessagesException : Exception {
	/// <summary>
	/// Carries a fixed message and no inner exception, so the cause must be logged before throwing.
	/// </summary>
	public FailedToCreateMessagesException() : base("There was an issue creating the messages for this remediation action") { }
}
