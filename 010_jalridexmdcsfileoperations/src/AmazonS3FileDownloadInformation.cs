/*
 * Holds the S3 key, bucket and credentials a download needs, each set once through init.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public sealed class AmazonS3FileDownloadInformation : FileDownloadInformation
{
    public string KeyName { get; init; }
    public string BucketName { get; init; }
    public AmazonS3Credentials AmazonS3Credentials { get; init; }
}
