/*
 * Update request for a scan pool: a required ID and a DTO whose only member is an optional name.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class UpdateScanPoolEvent : EventBusInternalLogMessage
{
    public required string ScanPoolId { get; set; }

    public required UpdateScanPoolDto ScanPool { get; set; }
}

[Serializable]
internal sealed class UpdateScanPoolDto
{
    public string? Name { get; set; }
}
