using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System;
using System.Text.Json.Serialization;

namespace jalridex.mdss.remediations;

/// <summary>
/// Event for performing RPC operations for the Object Information Database through the EventBus.
/// </summary>
[Serializable]
public sealed class ObjectInformationDbRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Initializes a new instance of the ObjectInformationDbRpcEvent class for deserialization.
    /// </summary>
    [JsonConstructor]
    public ObjectInformationDbRpcEvent() { }

    /// <summary>
    /// Initializes a new instance of the ObjectInformationDbRpcEvent class.
    /// </summary>
    /// <param name="objectInformationDbEventType">The type of operation to perform</param>
    /// <param name="objectId">The id of the object</param>
    /// <param name="objectInformationDbRpc">The Json object containing request parameters</param>
    /// <param name="messagePriority">The message priority for processing</param>
    /// <exception cref="System.ArgumentNullException">Thrown when objectInformationDbRpc or objectId is null</exception>
    public ObjectInformationDbRpcEvent(ObjectInformationDbEventType objectInformationDbEventType, string objectId, string objectInformationDbRpc, MessagePriority messagePriority)
    {
        // Both the RPC payload and the object id are required; the payload is checked first, so it
        // is reported when both are null.
        ObjectInformationDbEventType = objectInformationDbEventType;
        ObjectInformationDbRpc = objectInformationDbRpc ?? throw new ArgumentNullException(nameof(objectInformationDbRpc));
        ObjectId = objectId ?? throw new ArgumentNullException(nameof(objectId));
        MessagePriority = messagePriority;
    }

    /// <summary>
    /// The form the remediation workers use: medium priority, no tenant (single-tenant).
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public ObjectInformationDbRpcEvent(ObjectInformationDbEventType objectInformationDbEventType, string objectId, string objectInformationDbRpc)
        : this(objectInformationDbEventType, objectId, objectInformationDbRpc, MessagePriority.Medium)
    {
        TenantId = null;
    }

    /// <summary>
    /// Gets or sets the type of object information database operation to perform.
    /// </summary>
    public ObjectInformationDbEventType ObjectInformationDbEventType { get; set; }

    /// <summary>
    /// Gets or sets the Json object containing request parameters for the operation.
    /// </summary>
    public string ObjectInformationDbRpc { get; set; }

    /// <summary>
    /// Gets or sets the id of the object.
    /// </summary>
    public string ObjectId { get; set; }
}
