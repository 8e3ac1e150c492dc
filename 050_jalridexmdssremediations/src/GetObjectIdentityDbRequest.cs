using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a request to retrieve an object identity from the database based on specific query parameters.
/// </summary>
[Serializable]
public sealed class GetObjectIdentityDbRequest
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetObjectIdentityDbRequest"/> class.
    /// </summary>
    /// <param name="objectIdentityQueryData">The data required to query the object identity.</param>
    public GetObjectIdentityDbRequest(ObjectIdentityQueryData objectIdentityQueryData)
    {
        // The query data must not be null at construction, although the setter can still replace
        // it later.
        ObjectIdentityQueryData = objectIdentityQueryData ?? throw new ArgumentNullException(nameof(objectIdentityQueryData));
    }

    /// <summary>
    /// Gets or sets the data required to query the object identity.
    /// </summary>
    public ObjectIdentityQueryData ObjectIdentityQueryData { get; set; } 
}
