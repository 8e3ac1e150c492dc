namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents the parameters for renaming a blob in Azure Blob Storage.
/// </summary>
public sealed class BlobRenameParameters : BlobOperationsParameters
{
    /// <summary>
    /// Gets or sets the old file name of the blob.
    /// </summary>
    public string OldFileName { get; init; }

    /// <summary>
    /// Gets or sets the new file name of the blob.
    /// </summary>
    public string NewFileName { get; init; }
}
