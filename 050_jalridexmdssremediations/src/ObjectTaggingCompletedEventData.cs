#nullable enable

using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents an object after it has been tagged.
/// </summary>
[Serializable]
public sealed class ObjectTaggingCompletedEventData {
	/// <summary>
	/// Initializes a new instance of the <see cref="jalridex.mdss.remediations.ObjectTaggingCompletedEventData" /> class.
	/// </summary>
	/// <param name="scanInstanceResultI">The result of last scan instance.</param>
	/// <param name="timestamp">The value of the TimestampUtc field returned by the latest API call.</param>
	/// <param name="shouldNotRetry">Indicates whether this tag operation should not be retried.</param>
	public ObjectTaggingCompletedEventData(
		ScanInstanceResultI scanInstanceResultI, string timestamp, bool shouldNotRetry) {
		// No null checks; any argument, including a null result or timestamp, is stored as given.
		ScanInstanceResultI = scanInstanceResultI;
		Timestamp = timestamp;
		// A true value marks the tag operation as finished, so callers must not queue a retry.
		ShouldNotRetry = shouldNotRetry;
	}

	/// <summary>
	/// Gets or sets the result of last scan instance.
	/// </summary>
	/// <value>The result of last scan instance.</value>
	public ScanInstanceResultI ScanInstanceResultI { get; set; }

	/// <summary>
	/// Gets or sets the value of the TimestampUtc field returned by the latest API call.
	/// </summary>
	/// <value>
	/// The value of the TimestampUtc field returned by the latest API call.
	/// </value>
	public string Timestamp { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this tag operation should not be retried.
	/// If the tag operation is completed successfully, this tag operation should not be retried.
	/// </summary>
	/// <value>
	/// Indicates whether this tag operation should not be retried.
	/// </value>
	public bool ShouldNotRetry { get; set; }
}
