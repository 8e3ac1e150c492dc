/*
 * Data needed to move or copy one object between storages: download information, source and
 * destination storage and account metadata as strings, the object's path and relative name, and
 * flags. Account metadata stays settable after construction; the other members are set only at
 * initialization.
 */
using System;
using jalridex.mdcs.common;


namespace jalridex.mdss.remediations;

[Serializable]
public class FileMoveCopyMetadata
{
    public required DownloadObjectInformation ObjectDownloadInformation { get; init; }
    public required string SourceStorageMetadata { get; init; }
    public required string DestinationStorageMetadata { get; init; }
    public required string OriginalObjectPath { get; init; }
    public required string RelativeObjectName { get; init; }
    public string TagMetadata { get; init; }
    public required string DestinationAccountMetadata { get; set; }
    public required string SourceAccountMetadata { get; set; }
    public required bool IsCdrDependentAction { get; init; }

    public string DestinationUserId { get; init; }
}
