/*
 * Wraps a required test scan instance event for the pipeline.
 */
namespace jalridex.mdcs.scanning.service;

public sealed class TestScanInstanceCommandPipelineRequest
{
    public required TestScanInstanceEvent TestScanInstanceEvent { get; init; }
}
