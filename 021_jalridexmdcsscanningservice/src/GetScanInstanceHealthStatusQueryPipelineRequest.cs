namespace jalridex.mdcs.scanning.service;

/// <summary>
/// The pipeline request
/// </summary>
public sealed class GetScanInstanceHealthStatusQueryPipelineRequest
{
    /// <summary>
    /// The Scan Instance DTO
    /// </summary>
    public required ScanInstanceDto ScanInstance { get; init; }
}
