using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

/// <summary>
/// Drops the empty monthly partitions (named table_yyyy_MM) of a range-partitioned table whose month
/// ended on or before a date, in one transaction. The partition for all earlier dates is kept.
/// </summary>
public abstract class DropPartitionTransaction
{
    protected abstract string InfinitePartitionName { get; set; }
    protected abstract Regex PartitionNameRegex { get; set; }
    protected abstract string TableName { get; set; }

    public async Task<int> DropPartition(DbContext dbContext, DateTime olderThanDate, CancellationToken cancellationToken = default)
    {
        var strategy = dbContext.Database.CreateExecutionStrategy();
        return await strategy.ExecuteAsync(async () =>
        {
            await using var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken);
            var partitions = await dbContext.Database.SqlQueryRaw<string>(
                    """
                    SELECT c.relname AS "Value" FROM pg_inherits i
                    JOIN pg_class c ON c.oid = i.inhrelid
                    JOIN pg_class p ON p.oid = i.inhparent
                    WHERE p.relname = {0}
                    """, TableName)
                .ToListAsync(cancellationToken);

            var dropped = 0;
            foreach (var partition in partitions.Where(p => p != InfinitePartitionName && PartitionNameRegex.IsMatch(p)))
            {
                var month = DateTime.ParseExact(partition[^7..], "yyyy_MM", CultureInfo.InvariantCulture);
                if (month.AddMonths(1) > olderThanDate)
                    continue;

                // The name comes from pg_class and matched the pattern, so it is safe as an identifier.
                var hasRows = await dbContext.Database
                    .SqlQueryRaw<bool>($"SELECT EXISTS (SELECT 1 FROM \"{partition}\") AS \"Value\"")
                    .SingleAsync(cancellationToken);
                if (hasRows)
                    continue;

                // Detaching first lets PostgreSQL drop a partition of a table that foreign keys point at.
                await dbContext.Database.ExecuteSqlRawAsync($"ALTER TABLE \"{TableName}\" DETACH PARTITION \"{partition}\"", cancellationToken);
                await dbContext.Database.ExecuteSqlRawAsync($"DROP TABLE \"{partition}\"", cancellationToken);
                dropped++;
            }

            await transaction.CommitAsync(cancellationToken);
            return dropped;
        });
    }
}
