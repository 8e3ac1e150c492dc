using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Response of <see cref="GetScanInstanceHealthStatusQueryPipeline"/>
/// </summary>
public sealed class GetScanInstanceHealthStatusQueryPipelineResponse : HandlerResponse
{
}
