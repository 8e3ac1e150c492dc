/*
 * Adds a file path to the base upload's storage and stream.
 */
namespace jalridex.mdcs.@file.operations;

sealed class SmbFileUploadInformation : FileUploadInformation
{
    public string FilePath { get; init; }
}
