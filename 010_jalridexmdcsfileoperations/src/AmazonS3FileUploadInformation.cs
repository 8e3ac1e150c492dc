/*
 * Adds a file path to the base upload's storage and stream.
 */
namespace jalridex.mdcs.@file.operations;

sealed class AmazonS3FileUploadInformation : FileUploadInformation
{
    public string FilePath { get; init; }
}
