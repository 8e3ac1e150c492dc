using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a generic storage entity.
/// </summary>
[Serializable]
public sealed class GenericStorage
{
    /// <summary>
    /// Gets or sets the name of the storage entity.
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// Gets or sets the unique identifier of the storage entity.
    /// </summary>
    public string Id { get; set; } = null!;

    /// <summary>
    /// Gets or sets the client identifier associated with the storage entity.
    /// </summary>
    public string ClientId { get; set; } = null!;

    /// <summary>
    /// Gets or sets the type of the storage entity.
    /// </summary>
    public StorageTypeMessage StorageType { get; set; }

    /// <summary>
    /// Gets or sets the source of the storage entity.
    /// </summary>
    public string Source { get; set; } = null!;

    /// <summary>
    /// Gets or sets the functionality of the storage entity.
    /// </summary>
    public string StorageFunctionality { get; set; } = null!;
}
