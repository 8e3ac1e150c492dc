using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a remediation rule applied to this <see cref="jalridex.mdss.caching.RemediationActionEntry" />.
/// </summary>
[Serializable]
public sealed class ObjectMessageRemediationAction {
	/// <summary>
	/// Gets or sets the type of action that corresponds to this
	/// <see cref="jalridex.mdss.caching.RemediationActionEntry" />.
	/// </summary>
	/// <value>The type of action that corresponds to this
	/// <see cref="jalridex.mdss.caching.RemediationActionEntry" />.</value>
	public required ObjectMessageRemediationActionType ObjectActionType { get; init; }

	/// <summary>
	/// Gets or sets the applied state of the remediation action
	/// associated with this <see cref="jalridex.mdss.caching.RemediationActionEntry" />.
	/// </summary>
	/// <value>The applied state of the remediation action associated with this
	/// <see cref="jalridex.mdss.caching.RemediationActionEntry" />.</value>
	public required ObjectMessageRemediationActionState ObjectActionState { get; set; }

	/// <summary>
	/// Gets or sets the ID of this entry.
	/// </summary>
	/// <value>The ID of this entry.</value>
	public required string Id { get; set; }
}
