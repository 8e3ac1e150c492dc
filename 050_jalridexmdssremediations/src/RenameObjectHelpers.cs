namespace jalridex.mdss.remediations;

/// <summary>
/// Names given to an original while its sanitized copy takes its place, and on rollback.
/// </summary>
public static class RenameObjectHelpers
{
    public const string TempObjectSuffix = ".mdss_tmp";

    /// <summary>
    /// Name the original is renamed to while the sanitized copy is uploaded in its place.
    /// </summary>
    public static string GetTempObjectName(string objectName) => objectName + TempObjectSuffix;

    /// <summary>
    /// Name of the sanitized copy that a rollback removes: the converted name when the engine changed it,
    /// else the original's own name.
    /// </summary>
    public static string GetRollbackObjectName(string objectName, string cdrConvertedName) =>
        string.IsNullOrEmpty(cdrConvertedName) ? objectName : cdrConvertedName;

    /// <summary>
    /// The same object under another name in the same folder.
    /// </summary>
    public static ObjectMessage WithName(this ObjectMessage objectMessage, string newName)
    {
        var folderEnd = objectMessage.Path?.LastIndexOf('/') ?? -1;
        return new ObjectMessage
        {
            Id = objectMessage.Id,
            Name = newName,
            Path = folderEnd < 0 ? newName : objectMessage.Path![..(folderEnd + 1)] + newName,
            Hash = objectMessage.Hash,
            LastModified = objectMessage.LastModified,
            ScanId = objectMessage.ScanId,
            Size = objectMessage.Size,
            ObjectStorageMetadata = objectMessage.ObjectStorageMetadata,
        };
    }
}
