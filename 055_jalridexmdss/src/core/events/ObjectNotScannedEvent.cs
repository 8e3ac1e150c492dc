/*
 * Serializable event-bus message naming an object by id; ObjectScannedEvent extends it.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

[Serializable]
public class ObjectNotScannedEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
}
