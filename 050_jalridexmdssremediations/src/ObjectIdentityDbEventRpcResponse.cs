using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the response to an object identity event from the database.
/// </summary>
[Serializable]
public sealed class ObjectIdentityDbEventRpcResponse : RpcResponse
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectIdentityDbEventRpcResponse"/> class.
    /// </summary>
    public ObjectIdentityDbEventRpcResponse()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectIdentityDbEventRpcResponse"/> class.
    /// </summary>
    /// <param name="objectIdentityId">The unique identifier of the object identity.</param>
    /// <param name="objectIdentityHash">The hash of the object.</param>
    /// <param name="type">The type of the object identity.</param>
    public ObjectIdentityDbEventRpcResponse(string objectIdentityId, string objectIdentityHash, ObjectIdentityType type)
    {
        // Only the identifier is required; the hash may be null, which matches its nullable
        // property type.
        ObjectIdentityId = objectIdentityId ?? throw new ArgumentNullException(nameof(objectIdentityId));
        ObjectIdentityHash = objectIdentityHash;
        Type = type;
    }

    /// <summary>
    /// Gets or sets the unique identifier of the object identity.
    /// </summary>
    public string ObjectIdentityId { get; set; } = null!;

    /// <summary>
    /// Gets or initializes the hash of the object.
    /// </summary>
    public string? ObjectIdentityHash { get; init; }

    /// <summary>
    /// Gets or sets the type of the object identity.
    /// </summary>
    public ObjectIdentityType Type { get; set; }
}
