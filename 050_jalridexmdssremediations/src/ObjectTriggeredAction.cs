using System;
using System.Text.Json.Serialization;

namespace jalridex.mdss.remediations;

/// <summary>
/// Determines the type of task to be run and its status.
/// </summary>
[Serializable]
public sealed class ObjectTriggeredAction {
	/// <summary>
	/// Gets or sets the status of the process.
	/// </summary>
	/// <value>The status of the process.</value>
	public ObjectTriggeredActionStatus ActionStatus { get; set; }

	/// <summary>
	/// Gets or sets the type of action to be queued for processing.
	/// </summary>
	/// <value>The type of action to be queued for processing.</value>
	[JsonPropertyName("TriggeredActionType")]
	public ObjectTriggeredActionType ActionType { get; set; }
}
