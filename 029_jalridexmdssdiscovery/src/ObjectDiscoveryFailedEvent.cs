/*
 * Event reporting that discovery of one object failed. It carries the scan ID, the object's
 * information, a failure type and a reason text.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class ObjectDiscoveryFailedEvent : EventBusInternalMessage
{
    /// <summary>
    /// Empty constructor for deserialization. Callers using it must set all four required
    /// properties in an object initializer.
    /// </summary>
    public ObjectDiscoveryFailedEvent() { }

    /// <summary>
    /// SetsRequiredMembers is valid because this constructor assigns every required property, so
    /// callers need no initializer.
    /// </summary>
    [SetsRequiredMembers]
    public ObjectDiscoveryFailedEvent(string scanId, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType objectDiscoveryFailedType, string failedReason)
    {
        ScanId = scanId;
        ObjectDiscoveryFailedInformation = objectDiscoveryFailedInformation;
        ObjectDiscoveryFailedType = objectDiscoveryFailedType;
        FailedReason = failedReason;
    }

    /// <summary>
    /// The ID of the scan that triggered this discovery
    /// </summary>
    public required string ScanId { get; set; }

    public required ObjectDiscoveryFailedInformation ObjectDiscoveryFailedInformation { get; set; }
    public required ObjectDiscoveryFailedType ObjectDiscoveryFailedType { get; set; }
    public required string FailedReason { get; set; }
}
