/*
 * Extends the not-scanned message with a required scan instance id, a required object type and an
 * optional session cookie.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

[Serializable]
public sealed class ObjectScannedEvent : ObjectNotScannedEvent
{
    public required string ScanInstanceId { get; set; }
    public string? SessionCookie { get; set; }
    public required ObjectType ObjectType { get; set; }
}
