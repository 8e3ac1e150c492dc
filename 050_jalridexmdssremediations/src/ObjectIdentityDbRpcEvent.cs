using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System;
using System.Text.Json.Serialization;

namespace jalridex.mdss.remediations;

/// <summary>
/// Event for performing RPC operations on the Object Identity Database through the EventBus.
/// </summary>
[Serializable]
public sealed class ObjectIdentityDbRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Initializes a new instance of the ObjectIdentityDbRpcEvent class for deserialization.
    /// </summary>
    [JsonConstructor]
    public ObjectIdentityDbRpcEvent() { }

    /// <summary>
    /// Initializes a new instance of the ObjectIdentityDbRpcEvent class.
    /// </summary>
    /// <param name="objectIdentityDbEventType">The type of operation to perform</param>
    /// <param name="objectIdentityDbRpc">The Json object containing request parameters</param>
    /// <param name="messagePriority">The message priority for processing</param>
    /// <exception cref="System.ArgumentNullException">Thrown when objectIdentityDbRpc is null</exception>
    public ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType objectIdentityDbEventType, string objectIdentityDbRpc, MessagePriority messagePriority)
    {
        // The RPC payload is required; the event type and priority are taken as given.
        ObjectIdentityDbEventType = objectIdentityDbEventType;
        ObjectIdentityDbRpc = objectIdentityDbRpc ?? throw new ArgumentNullException(nameof(objectIdentityDbRpc));
        MessagePriority = messagePriority;
    }

    /// <summary>
    /// The form the remediation workers use: medium priority, no tenant (single-tenant).
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType objectIdentityDbEventType, string objectIdentityDbRpc)
        : this(objectIdentityDbEventType, objectIdentityDbRpc, MessagePriority.Medium)
    {
        TenantId = null;
    }

    /// <summary>
    /// Gets or sets the type of object identity database operation to perform.
    /// </summary>
    public ObjectIdentityDbEventType ObjectIdentityDbEventType { get; set; }

    /// <summary>
    /// Gets or sets the Json object containing request parameters for the operation.
    /// </summary>
    public string ObjectIdentityDbRpc { get; set; }
}
