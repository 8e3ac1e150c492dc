namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the metadata of a sanitized file.
/// </summary>
[Serializable]
public class SanitizedFileMetadata
{
    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the metadata of the file.
    /// </summary>
    public required string ObjectStorageMetadata { get; set; }
}
