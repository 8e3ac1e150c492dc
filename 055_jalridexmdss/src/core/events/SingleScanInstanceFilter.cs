/*
 * Serializable filter that selects a single scan instance by an optional id.
 */
namespace jalridex.mdss.core.events;

[Serializable]
public sealed class SingleScanInstanceFilter
{
    public string? ScanInstanceId { get; set; }
}
