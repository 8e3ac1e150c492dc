namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Represents an event indicating that a scan has been stopped, including related metadata and processing information.
/// </summary>
/// <remarks>This event is typically used within scan orchestration workflows to signal cancellation or
/// termination of a scan operation. All inherited properties from EventBusInternalMessage are available for additional
/// context and correlation.</remarks>
[Serializable]
public sealed class ScanStoppedEvent : EventBusInternalMessage
{
    /// <summary>
    /// Gets or sets the ID of the stopped scan.
    /// </summary>
    public required string ScanId { get; set; }
}
