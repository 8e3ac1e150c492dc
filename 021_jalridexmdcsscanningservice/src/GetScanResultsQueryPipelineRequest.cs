/*
 * Request data passed to a get-scan-results query pipeline: the scan request, the init result and
 * the scanning data.
 */
namespace jalridex.mdcs.scanning.service
{
    public sealed class GetScanResultsQueryPipelineRequest
    {
        internal ScanRequest ScanRequest { get; init; }
        internal ScanInstanceRequestResult InitScanResult { get; init; }
        internal ScanningData ScanningData { get; init; }
    }
}
