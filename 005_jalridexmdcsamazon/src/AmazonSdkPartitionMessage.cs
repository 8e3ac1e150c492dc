namespace jalridex.mdcs.amazon;

/// <summary>
/// Represents an Amazon S3 partition.
/// </summary>
[Serializable]
public class AmazonSdkPartitionMessage
{
    /// <summary>
    /// Gets the folder location of the Amazon S3 partition.
    /// </summary>
    public required string Folder { get; set; }
}
