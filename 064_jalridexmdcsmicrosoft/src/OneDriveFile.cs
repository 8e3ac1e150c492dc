using jalridex.mdcs.models;
using Microsoft.Graph.Models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// A file found in a drive, with the drive and its owner. File holds the name, Graph path, trimmed
/// ETag (as hash) and size that are stored for it.
/// </summary>
public sealed class OneDriveFile : IOneDriveFile
{
    private File? _file;

    public DriveItem DriveItem { get; init; }
    public string DriveId { get; init; }
    public OneDriveOwner Owner { get; init; }

    public File File => _file ??= new File
    {
        Name = DriveItem.Name, Path = DriveItem.GetFullPath(), Hash = DriveItem.TrimmedETag(), Size = DriveItem.Size ?? 0
    };

    public static OneDriveFile ToOneDriveFile(OneDriveFileDiscoveryDetails details) => new()
    {
        DriveItem = details.OneDriveItem, DriveId = details.DriveId, Owner = details.Owner
    };
}
