namespace jalridex.mdcs.scanning.service;

/// <summary>
/// The pipeline request
/// </summary>
public sealed class GetScanInstancePipelineRequest
{
    /// <summary>
    /// The received event message that indicates an object is ready to be scanned
    /// </summary>
    public required ObjectReadyForScanEvent Message { get; init; }
}
