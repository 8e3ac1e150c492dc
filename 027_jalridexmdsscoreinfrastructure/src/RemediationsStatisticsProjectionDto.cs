namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Data transfer object for remediation statistics projection.
/// </summary>
[Serializable]
public sealed class RemediationsStatisticsProjectionDto
{
	/// <summary>
	/// Gets or sets the tagging count.
	/// </summary>
	public required long TaggingCount { get; set; }
	/// <summary>
	/// Gets or sets the keep sanitized count.
	/// </summary>
	public required long KeepSanitizedCount { get; set; }
	/// <summary>
	/// Gets or sets the keep allowed count.
	/// </summary>
	public required long KeepAllowedCount { get; set; }
	/// <summary>
	/// Gets the keep blocked count.
	/// </summary>
	public long KeepBlockedCount { get; init; }
	/// <summary>
	/// Gets or sets the move allowed count.
	/// </summary>
	public required long MoveAllowedCount { get; set; }
	/// <summary>
	/// Gets or sets the move blocked count.
	/// </summary>
	public required long MoveBlockedCount { get; set; }
	/// <summary>
	/// Gets or sets the move sanitized count.
	/// </summary>
	public required long MoveSanitizedCount { get; set; }
	/// <summary>
	/// Gets or sets the copy allowed count.
	/// </summary>
	public required long CopyAllowedCount { get; set; }
	/// <summary>
	/// Gets or sets the copy blocked count.
	/// </summary>
	public required long CopyBlockedCount { get; set; }
	/// <summary>
	/// Gets or sets the delete blocked count.
	/// </summary>
	public required long DeleteBlockedCount { get; set; }
	/// <summary>
	/// Gets or sets the delete allowed count.
	/// </summary>
	public required long DeleteAllowedCount { get; set; }
}
