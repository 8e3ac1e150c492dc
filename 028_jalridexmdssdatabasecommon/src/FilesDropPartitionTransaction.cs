using System.Text.RegularExpressions;

namespace jalridex.mdss.database.common;

/// <summary>
/// Drops old empty monthly partitions of the files table.
/// </summary>
internal sealed partial class FilesDropPartitionTransaction : DropPartitionTransaction
{
    /// <inheritdoc/>
    protected override string InfinitePartitionName { get; set; } = DatabaseSchema.FilesStartPartition;

    /// <inheritdoc/>
    protected override Regex PartitionNameRegex { get; set; } = FilesPartitionNameRegex();

    /// <inheritdoc/>
    protected override string TableName { get; set; } = "files";

    [GeneratedRegex(@"^files_\d{4}_\d{2}$")]
    private static partial Regex FilesPartitionNameRegex();
}
