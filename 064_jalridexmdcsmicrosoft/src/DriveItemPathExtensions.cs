using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public static class DriveItemPathExtensions
{
    /// <summary>
    /// The parent's Graph path joined with the name, e.g. "/drive/root:/Docs/a.txt"; just the name
    /// when Graph gave no parent path.
    /// </summary>
    public static string GetFullPath(this DriveItem driveItem) =>
        string.IsNullOrEmpty(driveItem.ParentReference?.Path) ? driveItem.Name : $"{driveItem.ParentReference.Path}/{driveItem.Name}";

    /// <summary>The ETag without its quotes; it changes with every change of the item.</summary>
    public static string? TrimmedETag(this DriveItem driveItem) => driveItem.ETag?.Trim('"');
}
