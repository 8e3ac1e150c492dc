/*
 * Maps a Box file and its owning Box user onto the service's File model under a caller-chosen id.
 * The record starts InProgress with empty progress and default processing details. A BoxFileSource
 * keeps the Box file id and parent id so the file can be downloaded later.
 */
using jalridex.mdcs.box;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal static class BoxFileToFileConverter
{
    /// <summary>
    /// The fileId is the database id; it is separate from item.Id, which is stored only in
    /// FileSource.
    /// </summary>
    public static File Convert(
        Box.V2.Models.BoxFile item,
        string fileId,
        Scan scan,
        Box.V2.Models.BoxUser user)
    {
        var file = new File
        {
            Id = fileId,
            FileOwner = new FileOwner()
            {
                UserId = user.Id,
                EmailAddress = user.Login,
                FullName = user.Name,
                UserName = user.Login
            },
            ScanId = scan.Id,
            Progress = new Progress(),
            Name = item.Name,
            Path = item.GetFullPath(),
            Hash = item.Sha1,
            Size = item.Size ?? default,
            ProcessingState = ProcessingState.InProgress,
            Created = item.CreatedAt ?? DateTimeHelper.MinValueUtc,
            LastModified = item.ModifiedAt ?? DateTimeHelper.MinValueUtc,
            DiscoveryStarted = DateTime.UtcNow,
            FileProcessingDetails = FileProcessingDetails.Default,
            FileSource = new BoxFileSource()
            {
                ParentId = item.GetParentId(),
                FileId = item.Id
            }
        };

        return file;
    }
}
