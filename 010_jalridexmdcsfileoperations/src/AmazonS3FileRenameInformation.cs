/*
 * Adds an S3 source and object key to the base rename fields.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

sealed class AmazonS3FileRenameInformation : FileRenameInformation
{
    public AmazonS3Source Source { get; init; }
    public string KeyName { get; init; }
}
