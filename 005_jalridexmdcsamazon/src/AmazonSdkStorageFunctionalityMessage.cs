/*
 * Serializable report on whether a storage target supports object tags, metadata and checksums.
 * For metadata and checksums it also says whether they are moved. Each part can carry a Reason
 * text. Two static properties return preset states in which every flag is false. Each getter
 * builds a new object, so a caller can change the result without affecting later reads.
 */
namespace jalridex.mdcs.amazon;

[Serializable]
public sealed class AmazonSdkStorageFunctionalityMessage
{
    public TaggingFunctionality TaggingFunctionality { get; set; }
    public MetadataFunctionality MetadataFunctionality { get; set; }
    public ChecksumFunctionality ChecksumFunctionality { get; set; }

    /// <summary>
    /// Used when looking up the functionality failed. All three parts get the same reason text.
    /// </summary>
    public static AmazonSdkStorageFunctionalityMessage ErrorState
    {
        get
        {
            return new AmazonSdkStorageFunctionalityMessage
            {
                TaggingFunctionality = new TaggingFunctionality
                {
                    IsTaggingSupported = false,
                    Reason = "An error has occurred while trying to retrieve the storage functionality."
                },
                MetadataFunctionality = new MetadataFunctionality
                {
                    IsMetadataSupported = false,
                    MoveMetadata = false,
                    Reason = "An error has occurred while trying to retrieve the storage functionality."
                },
                ChecksumFunctionality = new ChecksumFunctionality
                {
                    IsChecksumSupported = false,
                    MoveChecksum = false,
                    Reason = "An error has occurred while trying to retrieve the storage functionality."
                }
            };
        }
    }

    /// <summary>
    /// Used when support could not be confirmed. Each part gets its own "cannot be verified"
    /// reason.
    /// </summary>
    public static AmazonSdkStorageFunctionalityMessage FailedToVerifyState
    {
        get
        {
            return new AmazonSdkStorageFunctionalityMessage
            {
                TaggingFunctionality = new TaggingFunctionality
                {
                    IsTaggingSupported = false, Reason = "Tagging functionality cannot be verified"
                },
                ChecksumFunctionality = new ChecksumFunctionality
                {
                    IsChecksumSupported = false, MoveChecksum = false, Reason = "Checksum functionality cannot be verified"
                },
                MetadataFunctionality = new MetadataFunctionality
                {
                    IsMetadataSupported = false, MoveMetadata = false, Reason = "Metadata functionality cannot be verified"
                }
            };
        }
    }
}

[Serializable]
public sealed class TaggingFunctionality
{
    /// <summary>
    /// Because the flag is required, every object initializer must set it. Reason may be left null.
    /// </summary>
    public required bool IsTaggingSupported { get; set; }
    public string? Reason { get; set; }
}

[Serializable]
public sealed class MetadataFunctionality
{
    public required bool IsMetadataSupported { get; set; }
    /// <summary>
    /// MoveMetadata is required alongside the support flag, so both must be set together.
    /// </summary>
    public required bool MoveMetadata { get; set; }
    public string? Reason { get; set; }
}

[Serializable]
public sealed class ChecksumFunctionality
{
    public required bool IsChecksumSupported { get; set; }
    /// <summary>
    /// This follows the same required pattern as metadata: support and move flags are both
    /// mandatory.
    /// </summary>
    public required bool MoveChecksum { get; set; }
    public string? Reason { get; set; }
}
