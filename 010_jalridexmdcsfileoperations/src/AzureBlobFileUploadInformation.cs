/*
 * Adds the blob name, container and blob type to the base upload's storage and stream.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

sealed class AzureBlobFileUploadInformation : FileUploadInformation
{
    public string Name { get; init; }
    public string ContainerName { get; init; }
    public BlobType BlobType { get; init; }
}
