using jalridex.mdcs.common;

namespace jalridex.mdcs.models;

/// <summary>
/// BoxSource
/// </summary>
public sealed class BoxSource : StorageSource
{
    /// <summary>
    /// Gets or sets the User Name.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Gets or sets the Group Name.
    /// </summary>
    public string GroupName { get; set; }

    /// <summary>
    /// Gets or sets the UserId.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets the FolderPath.
    /// </summary>
    public string FolderPath { get; set; }

    /// <summary>
    /// Paths are shown relative to FolderPath, which is also the storage location.
    /// </summary>
    public override string GetFilePathForDisplay(string filePath) => PathHelper.RemoveSubPath(filePath, FolderPath);

    public override string GetStorageLocation() => FolderPath;
}
