/*
 * Serializable message with an optional bucket name and folder location.
 */
namespace jalridex.mdcs.amazon;

[Serializable]
public sealed class AmazonSdkSourceMessage
{
    public string? BucketName { get; set; }
    public string? FolderLocation { get; set; }
}
