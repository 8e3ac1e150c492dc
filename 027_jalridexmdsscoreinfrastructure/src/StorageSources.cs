/*
 * Plain serializable classes, each describing where inside one kind of storage a storage record
 * points: a bucket, container, share or folder, with an owning user or group for some. Most pair a
 * required root name with an optional FolderLocation below it. FtpSource and MftSource carry only
 * optional fields, and GraphSource makes everything optional because which of Member or UserInfo
 * is filled depends on the storage kind.
 */
namespace jalridex.mdss.core.infrastructure;

// Provider-specific shapes of NewStorage.Source (JSON), read by StorageDto and the services.

[Serializable]
public sealed class AmazonS3Source
{
    public string BucketName { get; set; }
    public string? FolderLocation { get; set; }
}

[Serializable]
public sealed class AlibabaCloudSource
{
    public string BucketName { get; set; }
    public string? FolderLocation { get; set; }
}

[Serializable]
public sealed class AzureBlobSource
{
    /// <summary>
    /// Holds only a container name, with no folder field, unlike the bucket-based sources.
    /// </summary>
    public string Container { get; set; }
}

[Serializable]
public sealed class AzureFilesSource
{
    public string ShareName { get; set; }
    public string? FolderLocation { get; set; }
}

[Serializable]
public sealed class BoxSource
{
    /// <summary>
    /// All four members are required strings, and the folder is FolderPath rather than the
    /// FolderLocation used elsewhere.
    /// </summary>
    public string UserName { get; set; }
    public string GroupName { get; set; }
    public string UserId { get; set; }
    public string FolderPath { get; set; }
}

[Serializable]
public sealed class FtpSource
{
    public string? FolderPath { get; set; }
}

[Serializable]
public sealed class GoogleCloudSource
{
    public string BucketName { get; set; }
    public string? FolderLocation { get; set; }
}

/// <summary>
/// OneDrive and SharePoint Online: SharePoint storages carry Member (the document library),
/// the others UserInfo.
/// </summary>
[Serializable]
public sealed class GraphSource
{
    public string? Group { get; set; }
    public string? GroupUrl { get; set; }
    public string? FolderLocation { get; set; }
    public StorageMemberDto? Member { get; set; }
    public GraphUserInfo? UserInfo { get; set; }
}

[Serializable]
public sealed class GraphUserInfo
{
    public string Upn { get; set; }
    public string UserId { get; set; }
}

[Serializable]
public sealed class SftpSource
{
    /// <summary>
    /// SftpSource, SmbSource and NfsSource each hold a single required SharePath and nothing else.
    /// </summary>
    public string SharePath { get; set; }
}

[Serializable]
public sealed class SmbSource
{
    public string SharePath { get; set; }
}

[Serializable]
public sealed class NfsSource
{
    public string SharePath { get; set; }
}

[Serializable]
public sealed class MftSource
{
    public string? FolderLocation { get; set; }
    /// <summary>
    /// A single string, not a list, even though it names users to scan.
    /// </summary>
    public string? ScanUsers { get; set; }
}

[Serializable]
public sealed class SharepointOnPremSource
{
    public string? DocumentLibrary { get; set; }
    public string? DocumentLibraryUrl { get; set; }
    public string? FolderLocation { get; set; }
}

[Serializable]
public sealed class OracleSdkSource
{
    public string BucketName { get; set; }
    public string? FolderLocation { get; set; }
}
