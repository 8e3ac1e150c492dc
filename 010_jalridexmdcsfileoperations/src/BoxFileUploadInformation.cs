/*
 * Adds a user id, parent id and file name to the base upload's storage and stream.
 */
namespace jalridex.mdcs.@file.operations;

sealed class BoxFileUploadInformation : FileUploadInformation
{
    public string UserId { get; init; }
    public string ParentId { get; init; }
    public string FileName { get; init; }
}
