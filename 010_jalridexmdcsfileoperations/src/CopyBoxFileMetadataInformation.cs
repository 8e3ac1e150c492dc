/*
 * Describes both ends of a Box metadata copy. The source and the destination each carry their own
 * credentials, user id and file id, so the two sides need not match.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

sealed class CopyBoxFileMetadataInformation : CopyFileMetadataInformation
{
    public BoxCredentials SourceStorageCredentials { get; init; }
    public string SourceUserId { get; init; }
    public string SourceFileId { get; init; }
    public BoxCredentials DestinationStorageCredentials { get; init; }
    public string DestinationUserId { get; init; }
    public string DestinationFileId { get; init; }
}
