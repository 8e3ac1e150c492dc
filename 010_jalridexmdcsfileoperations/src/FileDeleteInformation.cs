/*
 * Abstract base for delete requests that holds internal credentials and a file source, plus an S3
 * variant that adds an S3 source and a key.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public abstract class FileDeleteInformation
{
    internal StorageCredentials StorageCredentials { get; init; }
    internal FileSource FileSource { get; init; }
}

sealed class AmazonS3FileDeleteInformation : FileDeleteInformation
{
    public AmazonS3Source Source { get; init; }
    public string KeyName { get; init; }
}
