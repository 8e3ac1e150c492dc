using System.Data;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace jalridex.mdss.database.common;

/// <summary>
/// Creates on a PostgreSQL database the tables of a context's model that it lacks, with their keys
/// and indexes; tables that exist are left as they are, so every context sharing the database can
/// run it at start. files is partitioned by month of ScanCompletedTime (one partition for all earlier
/// dates, then the current and 35 following months, named as DatabasePartitioningJob names them), logs
/// (017's audit log) the same way by month of Timestamp, and object_identity by hash of Id into
/// object_identity_hash_0 … _9. When a context's tables are all new, its migrations are recorded as
/// applied, since the tables already have their final shape.
/// </summary>
public static class DatabaseSchema
{
    public const string FilesStartPartition = "files_0001_01";
    private const int MonthsAhead = 36;
    private const int ObjectIdentityPartitions = 10;
    private const long SchemaLockKey = 2028_0001;

    private static readonly Dictionary<string, string> PartitionKeys = new()
    {
        ["files"] = "RANGE (\"ScanCompletedTime\")",
        ["logs"] = "RANGE (\"Timestamp\")",
        ["object_identity"] = "HASH (\"Id\")"
    };

    public static async Task EnsureSchemaAsync(this DatabaseFacade database, CancellationToken cancellationToken = default)
    {
        var model = database.GetService<IDesignTimeModel>().Model;
        var operations = database.GetService<IMigrationsModelDiffer>().GetDifferences(null, model.GetRelationalModel());
        var sqlGenerator = database.GetService<IMigrationsSqlGenerator>();
        var history = database.GetService<IHistoryRepository>();

        await database.OpenConnectionAsync(cancellationToken);
        try
        {
            // Programs starting together take turns, so no table is created twice.
            await ExecuteAsync(database, "SELECT pg_advisory_lock(@key)", cancellationToken, SchemaLockKey);
            try
            {
                var existing = (await database.SqlQueryRaw<string>(
                        "SELECT tablename AS \"Value\" FROM pg_tables WHERE schemaname = current_schema()")
                    .ToListAsync(cancellationToken)).ToHashSet();
                var tables = operations.OfType<CreateTableOperation>().Select(t => t.Name).ToList();

                foreach (var operation in operations.Where(o => o is not ITableMigrationOperation t || !existing.Contains(t.Table)))
                {
                    foreach (var command in sqlGenerator.Generate([operation], model))
                        await ExecuteAsync(database, WithPartitioning(operation, command.CommandText), cancellationToken);

                    if (operation is CreateTableOperation { Name: "files" or "logs" } monthly)
                        await CreateMonthlyPartitionsAsync(database, monthly.Name, DateTime.UtcNow, cancellationToken);
                    else if (operation is CreateTableOperation { Name: "object_identity" })
                        for (var i = 0; i < ObjectIdentityPartitions; i++)
                            await ExecuteAsync(database,
                                $"CREATE TABLE \"object_identity_hash_{i}\" PARTITION OF object_identity FOR VALUES WITH (MODULUS {ObjectIdentityPartitions}, REMAINDER {i})",
                                cancellationToken);
                }

                await history.CreateIfNotExistsAsync(cancellationToken);
                if (tables.Count > 0 && !tables.Any(existing.Contains))
                {
                    var applied = (await history.GetAppliedMigrationsAsync(cancellationToken)).Select(r => r.MigrationId).ToHashSet();
                    foreach (var migration in database.GetMigrations().Where(m => !applied.Contains(m)))
                        await ExecuteAsync(database, history.GetInsertScript(new HistoryRow(migration, ProductInfo.GetVersion())), cancellationToken);
                }
            }
            finally
            {
                await ExecuteAsync(database, "SELECT pg_advisory_unlock(@key)", CancellationToken.None, SchemaLockKey);
            }
        }
        finally
        {
            await database.CloseConnectionAsync();
        }
    }

    private static string WithPartitioning(MigrationOperation operation, string sql) =>
        operation is CreateTableOperation table && PartitionKeys.TryGetValue(table.Name, out var key)
            ? sql.TrimEnd().TrimEnd(';') + $" PARTITION BY {key};"
            : sql;

    private static async Task CreateMonthlyPartitionsAsync(DatabaseFacade database, string table, DateTime now, CancellationToken cancellationToken)
    {
        var first = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        await ExecuteAsync(database,
            $"CREATE TABLE \"{table}_0001_01\" PARTITION OF \"{table}\" FOR VALUES FROM (MINVALUE) TO ('{first.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}')",
            cancellationToken);
        for (var month = first; month < first.AddMonths(MonthsAhead); month = month.AddMonths(1))
            await ExecuteAsync(database,
                string.Format(CultureInfo.InvariantCulture, "CREATE TABLE \"{2}_{0:yyyy_MM}\" PARTITION OF \"{2}\" FOR VALUES FROM ('{0:yyyy-MM-dd}') TO ('{1:yyyy-MM-dd}')",
                    month, month.AddMonths(1), table),
                cancellationToken);
    }

    private static async Task ExecuteAsync(DatabaseFacade database, string sql, CancellationToken cancellationToken, long? key = null)
    {
        await using var command = database.GetDbConnection().CreateCommand();
        command.CommandText = sql;
        if (key is not null)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "key";
            parameter.DbType = DbType.Int64;
            parameter.Value = key.Value;
            command.Parameters.Add(parameter);
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
