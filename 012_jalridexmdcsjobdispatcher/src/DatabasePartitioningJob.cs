/*
 * Keeps monthly PostgreSQL partitions ready for the date-partitioned files and logs tables,
 * running every 14 days. For each table it builds one conditional CREATE statement for the current
 * month and for each of the next 35 months. Each statement runs through the FilesDbContext
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class DatabasePartitioningJob : Job, IDatabasePartitioningJob
{
  private readonly FilesDbContext objectsDbContext;

  private static readonly IList<string> DatePartitionedTables = ["files", "logs"];

  private const int PartitionedMonths = 36;

  protected override TimeSpan RunInterval => TimeSpan.FromDays(14);
  protected override string JobName => nameof(DatabasePartitioningJob);
  protected override bool UseSemaphore => true;

  public DatabasePartitioningJob(FilesDbContext objectsDbContext)
  {
    this.objectsDbContext = objectsDbContext;
  }

  protected override async Task DoJob(CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    using (TimeMeasure.Start(GetJobTemplateLog()))
      await Execute(cancellationToken);
  }

  private async Task Execute(CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Captured once so both tables get partitions for the same months, even if the run crosses a
    // month boundary.
    var jobDate = DateTime.UtcNow;

    foreach (var tableName in DatePartitionedTables)
    {
      Serilog.Log.Debug("Creating partitions for table {TableName} starting from {JobDate}", tableName, jobDate);
      for (var monthOffset = 0; monthOffset < PartitionedMonths; monthOffset++)
        try
        {
          var date = jobDate.AddMonths(monthOffset);
          var partitionSqlCommand = GetCreatePartitionIfNotExistsSqlCommand(tableName, date);
          await objectsDbContext.Database.ExecuteSqlRawAsync(partitionSqlCommand, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
          // A failed month is logged and the loop moves on. The filter excludes cancellation, so
          // cancelling still stops the job.
          Serilog.Log.Error(ex, "Error while creating partition for table {TableName} for month {MonthOffset} from {JobDate}", tableName, monthOffset, jobDate);
        }
    }
  }

  private static string GetCreatePartitionIfNotExistsSqlCommand(string tableName, DateTime date)
  {
    // Only the date part goes into the bounds, so the 01:01:01 time drops out and the range runs
    // from the 1st of the month to the 1st of the next. For December, AddMonths rolls the end into
    // January of the next year.
    var begin = new DateTime(date.Year, date.Month, 1, 1, 1, 1, DateTimeKind.Utc);
    var end = begin.AddMonths(1);

    // A date in March of year YYYY gives files_YYYY_03. The existence check looks up this name in
    // the public schema, so reruns skip months that already exist.
    var partitionTableNameForDate = $"{tableName}_{date:yyyy_MM}";

    return $@"    DO $$
    BEGIN
        IF NOT EXISTS (
            SELECT 1 FROM pg_class c
            JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE c.relname = '{partitionTableNameForDate}' AND n.nspname = 'public'
        ) THEN
            EXECUTE format('CREATE TABLE ""%s"" PARTITION OF %s FOR VALUES FROM (%L) TO (%L)',
                          '{partitionTableNameForDate}', '{tableName}', '{begin:yyyy-MM-dd}', '{end:yyyy-MM-dd}');
        END IF;
    END $$;";
  }
}
