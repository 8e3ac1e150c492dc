/*
 * Holds the storage, identity and location fields shared by File and FileVersion. These include
 * ids, name, paths, hash, size, modification time and file type category.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class FileBase
{
    /// <summary>
    /// In File, Id alone does not identify a row; the mapping pairs it with ScanCompletedTime.
    /// </summary>
    public required string Id { get; set; }
    public required string ScanId { get; set; }
    public required string StorageId { get; set; }
    public string? ScanWorkflowSnapshotId { get; set; }
    public string? MetaDefenderCoreUrl { get; set; }
    public required string Name { get; set; }
    public required string Path { get; set; }
    public required string Hash { get; set; }
    public required string ObjectStorageMetadata { get; set; }
    public required long Size { get; set; }
    public required DateTime LastModified { get; set; }
    public required string StorageLocation { get; set; }
    public FileTypeCategory? FileTypeCategory { get; set; }
    public required string PathForDisplay { get; set; }
    public string? Extension { get; set; }
}
