using System.Text.RegularExpressions;

using jalridex.mdss.database.common;

namespace jalridex.mdcs.logging.service;

// This class is used to drop old partitions of the logs table

internal partial class LogsDropPartitionTransaction : DropPartitionTransaction
{
    /// <inheritdoc/>
    protected override string InfinitePartitionName { get; set; } = "logs_0001_01"; // do not delete this partition

    /// <inheritdoc/>
    protected override Regex PartitionNameRegex { get; set; } = LogsPartitionNameRegex();

    /// <inheritdoc/>
    protected override string TableName { get; set; } = "logs";

    /// <summary>
    /// Only names shaped like logs_YYYY_MM match this pattern and are considered for dropping. The
    /// infinite partition is named separately so that it is kept.
    /// </summary>
    [GeneratedRegex(@"^logs_\d{4}_\d{2}$", RegexOptions.Compiled)]
    private static partial Regex LogsPartitionNameRegex();
}
