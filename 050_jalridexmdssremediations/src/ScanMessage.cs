using System;
using System.Text.Json.Serialization;

using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a Metadefender message about an ongoing scan.
/// </summary>
[Serializable]
public sealed class ScanMessage {
	/// <summary>
	/// Initializes a new instance of the <see cref="jalridex.mdss.remediations.ScanMessage" /> class.
	/// </summary>
	/// <param name="id">The ID of the scan.</param>
	/// <param name="scanTypeMessage">The scan type message of this scan.</param>
	public ScanMessage(string id, ScanTypeMessage scanTypeMessage) {
		Id = id;
		ScanTypeMessage = scanTypeMessage;
		// Starts empty, not null. Per the property docs only null leaves the partition out, so an
		// empty value may still be sent.
		ScanPartition = string.Empty;
	}

	/// <summary>
	/// Gets or sets the ID of the scan.
	/// </summary>
	/// <value>The ID of the scan.</value>
	public string Id { get; set; }

	/// <summary>
	/// Gets or sets the scan type message of this scan.
	/// </summary>
	/// <value>The scan type message of this scan.</value>
	[JsonPropertyName("ScanType")]
	public ScanTypeMessage ScanTypeMessage { get; set; }

	/// <summary>
	/// Gets or sets the scan message priority.
	/// </summary>
	/// <value>The scan message priority.</value>
	public MessagePriority Priority { get; set; }

	/// <summary>
	/// The name of the scan partition where the result is saved. Value <see langword="null" />
	/// indicates that the scan partition is not set and the value will not be sent to the
	/// Scanning Result Posting API.
	/// </summary>
	public string ScanPartition { get; set; }
}
