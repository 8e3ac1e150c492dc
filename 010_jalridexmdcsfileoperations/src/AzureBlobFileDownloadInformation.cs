/*
 * Download parameters for Azure blob storage: container and credentials are public, while the blob
 * name has an internal init accessor.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public sealed class AzureBlobFileDownloadInformation : FileDownloadInformation
{
    public string ContainerName { get; init; }
    public AzureBlobCredentials AzureBlobCredentials { get; init; }
    internal string Name { get; init; }
}
