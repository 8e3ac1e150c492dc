/*
 * Update request for a scan instance: the required target ID and a DTO whose URL, API key and
 * timeout are each optional.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class UpdateScanInstanceEvent : EventBusInternalLogMessage
{
    public required string ScanInstanceId { get; set; }

    public required UpdateScanInstanceDto ScanInstance { get; set; }
}

[Serializable]
internal sealed class UpdateScanInstanceDto
{
    public string? Url { get; set; }
    public string? ApiKey { get; set; }
    public TimeSpan? Timeout { get; set; }
}
