using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// A file to download, with the Box metadata (user and object id) stored when it was discovered.
/// </summary>
internal sealed class BoxObjectDownloadMetadata : ObjectDownloadMetadata
{
    public required string ObjectStorageMetadata { get; init; }
}
