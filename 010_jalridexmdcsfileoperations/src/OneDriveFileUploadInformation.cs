/*
 * OneDrive upload request that adds the user, drive, parent folder, file name and size, plus a
 * helper that formats them for logs.
 */
namespace jalridex.mdcs.@file.operations;

sealed class OneDriveFileUploadInformation : FileUploadInformation
{
    public string UserId { get; init; }
    public string DriveId { get; init; }
    public string ParentFolderId { get; init; }
    public string FileName { get; init; }
    public long Size { get; init; }

    /// <summary>
    /// The stream and the storage are left out, and null strings print as empty text.
    /// </summary>
    internal string GetLogInfo()
    {
        return $"FileName: {FileName}, " +
               $"UserId: {UserId}, " +
               $"DriveId: {DriveId}, " +
               $"ParentFolderId: {ParentFolderId}, " +
               $"Size: {Size}";
    }
}
