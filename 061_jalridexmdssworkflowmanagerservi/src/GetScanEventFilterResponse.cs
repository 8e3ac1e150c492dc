namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanEventFilterResponse
{
    // The list of scans returned by the query
    public required IEnumerable<Scan> Scans { get; set; }

    // The total count of scans matching the filter (for pagination)
    public required long TotalCount { get; set; }
}
