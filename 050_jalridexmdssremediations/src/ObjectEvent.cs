/*
 * Base for messages about one object in one scan instance. The parameterless constructor leaves
 * both ids null for deserializers, while the other constructor rejects a null id with
 * ArgumentNullException.
 */
using System;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.remediations;

[Serializable]
public abstract class ObjectEvent : EventBusInternalMessage
{
    protected ObjectEvent()
    {
    }

    protected ObjectEvent(string objectId, string scanInstanceId)
    {
        ObjectId = objectId ?? throw new ArgumentNullException(nameof(objectId));
        ScanInstanceId = scanInstanceId ?? throw new ArgumentNullException(nameof(scanInstanceId));
    }

    public string ObjectId { get; set; }
    public string ScanInstanceId { get; set; }
}
