/*
 * Stores and moves scheduled jobs through the PostgreSQL table scheduled_jobs, using EF Core for
 * most updates and raw Npgsql commands for singleton inserts, payload overwrites and the
 * row-locking reads. The raw commands run on the context's own connection and join its current
 * transaction, so locks taken by FOR UPDATE SKIP LOCKED last until ExecuteInTransaction commits.
 * Status changes are conditional updates that return true only when a row matched, which lets two
 * dispatchers race for the same job with only one winning. The raw SQL filters Status with the
 * literals 0 and 1 and writes the status as a smallint. Tenant scoping in that SQL is switched by
 * the multi-tenant environment flag, while the EF updates pass the tenant provider to the audited
 * extension methods.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Methods that return bool report whether at least one row was inserted or changed, not whether
/// the job exists.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ScheduledJobRepository : IScheduledJobRepository
{
    #region Private Fields

    private readonly JobDispatcherDbContext _dbContext;
    /// <summary>
    /// Supplies the tenant id bound into the raw SQL when multi-tenancy is on, and is handed to the
    /// audited update and tenant delete extensions.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;

    /// <summary>All columns to select when returning a <see cref="ScheduledJob"/> via raw SQL <c>RETURNING</c>.</summary>
    private const string AllColumns = """
                                      "Id", "CallerServiceName", "JobName", "Payload", "CallbackQueue",
                                      "Status", "RetryCount", "MaxRetries", "TtlSeconds", "IsSingleton",
                                      "TriggeredAt", "CompletedAt", "ErrorMessage", "CreatedAt", "LastUpdated", "TenantId"
                                      """;

    #endregion

    #region Constructors

    public ScheduledJobRepository(JobDispatcherDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// SaveChangesAsync flushes every change the shared context is tracking, not only this job, so
    /// the result is true when any entry was written.
    /// </summary>
    public async Task<bool> Add(ScheduledJob job, CancellationToken ct)
    {
        _dbContext.ScheduledJobs.Add(job);
        var entries = await _dbContext.SaveChangesAsync(ct);
        return entries > 0;
    }

    /// <summary>
    /// Returns false, without throwing, when a pending singleton with the same job name and tenant
    /// already exists; ON CONFLICT DO NOTHING then inserts nothing and RETURNING yields no row.
    /// </summary>
    public async Task<bool> TryAddSingleton(ScheduledJob job, CancellationToken ct)
    {
        var now = DateTime.UtcNow;
        // The raw INSERT bypasses EF Core, so timestamps are filled here; the non-null assertions
        // on createdAt and lastUpdated below depend on this.
        job.CreatedAt ??= now;
        job.LastUpdated ??= now;

        // Get the underlying Npgsql connection and transaction from EF Core's current context.
        var connection = (NpgsqlConnection)_dbContext.Database.GetDbConnection();
        // EF Core leaves a connection it did not open to its owner, so once opened here it stays
        // open for later commands on the same context.
        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        // Null when no EF transaction is active, in which case the insert commits on its own.
        var transaction = _dbContext.Database.CurrentTransaction?.GetDbTransaction() as NpgsqlTransaction;

        // The conflict target and its WHERE clause must match a partial unique index on JobName
        // and COALESCE of TenantId for Postgres to accept them. COALESCE makes a NULL tenant count
        // as a value, so single-tenant mode still deduplicates by name. Only pending singletons
        // conflict, so once one moves to in-progress another can be queued. A clash on a different
        // constraint, such as a duplicate Id, is not covered and still raises.
        const string sql = """
                           INSERT INTO scheduled_jobs (
                               "Id", "CallerServiceName", "JobName", "Payload", "CallbackQueue",
                               "Status", "RetryCount", "MaxRetries", "TtlSeconds", "IsSingleton",
                               "TriggeredAt", "CompletedAt", "ErrorMessage", "CreatedAt", "LastUpdated", "TenantId"
                           )
                           VALUES (
                               @id, @callerServiceName, @jobName, @payload::jsonb, @callbackQueue,
                               @status, @retryCount, @maxRetries, @ttlSeconds, @isSingleton,
                               @triggeredAt, @completedAt, @errorMessage, @createdAt, @lastUpdated, @tenantId
                           )
                           ON CONFLICT ("JobName", COALESCE("TenantId", ''))
                           WHERE "IsSingleton" = true AND "Status" = 0
                           DO NOTHING
                           RETURNING "Id";
                           """;

        await using var cmd = new NpgsqlCommand(sql, connection, transaction);
        cmd.Parameters.Add(new NpgsqlParameter("id", NpgsqlDbType.Text) { Value = job.Id });
        cmd.Parameters.Add(new NpgsqlParameter("callerServiceName", NpgsqlDbType.Text) { Value = job.CallerServiceName });
        cmd.Parameters.Add(new NpgsqlParameter("jobName", NpgsqlDbType.Text) { Value = job.JobName });
        // Sent as text and cast to jsonb in the SQL, so a payload that is not valid JSON makes the
        // whole insert fail.
        cmd.Parameters.Add(new NpgsqlParameter("payload", NpgsqlDbType.Text) { Value = job.Payload });
        cmd.Parameters.Add(new NpgsqlParameter("callbackQueue", NpgsqlDbType.Text) { Value = job.CallbackQueue });
        // Written as a smallint, matching the GetInt16 read in ReadJob and the numeric Status
        // literals in the queries.
        cmd.Parameters.Add(new NpgsqlParameter("status", NpgsqlDbType.Smallint) { Value = (short)job.Status });
        cmd.Parameters.Add(new NpgsqlParameter("retryCount", NpgsqlDbType.Integer) { Value = job.RetryCount });
        cmd.Parameters.Add(new NpgsqlParameter("maxRetries", NpgsqlDbType.Integer) { Value = job.MaxRetries });
        cmd.Parameters.Add(new NpgsqlParameter("ttlSeconds", NpgsqlDbType.Integer) { Value = job.TtlSeconds });
        cmd.Parameters.Add(new NpgsqlParameter("isSingleton", NpgsqlDbType.Boolean) { Value = job.IsSingleton });
        // Optional values are mapped to DBNull so that Postgres receives SQL NULL.
        cmd.Parameters.Add(new NpgsqlParameter("triggeredAt", NpgsqlDbType.TimestampTz) { Value = (object?)job.TriggeredAt ?? DBNull.Value });
        cmd.Parameters.Add(new NpgsqlParameter("completedAt", NpgsqlDbType.TimestampTz) { Value = (object?)job.CompletedAt ?? DBNull.Value });
        cmd.Parameters.Add(new NpgsqlParameter("errorMessage", NpgsqlDbType.Text) { Value = (object?)job.ErrorMessage ?? DBNull.Value });
        cmd.Parameters.Add(new NpgsqlParameter("createdAt", NpgsqlDbType.TimestampTz) { Value = job.CreatedAt!.Value });
        cmd.Parameters.Add(new NpgsqlParameter("lastUpdated", NpgsqlDbType.TimestampTz) { Value = job.LastUpdated!.Value });

        // job.TenantId itself is not used here. The stored tenant comes from the provider when
        // multi-tenancy is enabled and is NULL otherwise.
        string? tenantId = IsMultiTenantEnabled() ? _tenantProvider.TenantId : null;
        cmd.Parameters.Add(new NpgsqlParameter("tenantId", NpgsqlDbType.Text)
        {
            Value = tenantId ?? (object)DBNull.Value
        });

        // A scalar comes back only when RETURNING produced a row, so a skipped insert gives null
        // and the method returns false.
        var result = await cmd.ExecuteScalarAsync(ct);
        return result is not null;
    }

    /// <summary>
    /// Picks the oldest pending jobs by CreatedAt, up to batchSize. Rows that another transaction
    /// has locked are skipped, so parallel dispatchers get disjoint batches. Without an active
    /// transaction the statement autocommits and its locks end at once.
    /// </summary>
    public Task<IReadOnlyList<ScheduledJob>> GetPendingJobs(int batchSize, CancellationToken ct)
    {
        // The leading newline and AND append the clause after the Status condition.
        // ExecuteJobQueryAsync binds @tenantId under the same flag, so the text and the parameters
        // always agree.
        string tenantFilter = IsMultiTenantEnabled() ? "\n  AND \"TenantId\" = @tenantId" : string.Empty;
        var sql = $"""
                   SELECT {AllColumns}
                   FROM scheduled_jobs
                   WHERE "Status" = 0{tenantFilter}
                   ORDER BY "CreatedAt"
                   LIMIT @batchSize
                   FOR UPDATE SKIP LOCKED
                   """;

        return ExecuteJobQueryAsync(sql, batchSize, ct);
    }

    /// <summary>
    /// For example, a job triggered at 10:00:00 with TtlSeconds 300 qualifies after 10:05:00. A
    /// NULL TriggeredAt makes the comparison NULL, so such rows are never returned. There is no
    /// ORDER BY, so which rows fill a batch is not defined.
    /// </summary>
    public Task<IReadOnlyList<ScheduledJob>> GetTimedOutJobs(int batchSize, CancellationToken ct)
    {
        // TtlSeconds > 0 guard is intentional — TtlSeconds == 0 means "no timeout".
        string tenantFilter = IsMultiTenantEnabled() ? "\n  AND \"TenantId\" = @tenantId" : string.Empty;
        var sql = $"""
                   SELECT {AllColumns}
                   FROM scheduled_jobs
                   WHERE "Status" = 1
                     AND "TtlSeconds" > 0
                     AND "TriggeredAt" + make_interval(secs => "TtlSeconds") < now(){tenantFilter}
                   LIMIT @batchSize
                   FOR UPDATE SKIP LOCKED
                   """;

        return ExecuteJobQueryAsync(sql, batchSize, ct);
    }

    /// <summary>
    /// Works as a compare-and-set. The row is switched to in-progress and stamped with TriggeredAt
    /// only if it is still pending, so a caller that loses the race or passes an unknown id gets
    /// false.
    /// </summary>
    public async Task<bool> UpdatePendingJobToInProgress(string jobId, CancellationToken ct)
    {
        int rows = await _dbContext.ScheduledJobs
            .Where(j => j.Status == ScheduledJobStatus.Pending
                        && j.Id == jobId)
            .ExecuteAuditedUpdateAsync(
                u => u.SetProperty(x => x.Status, ScheduledJobStatus.InProgress)
                    .SetProperty(x => x.TriggeredAt, DateTime.UtcNow),
                _tenantProvider,
                ct);

        return rows > 0;
    }

    /// <summary>
    /// The caller's setters are applied only while the job is in progress; a job that has already
    /// left that state is untouched and the result is false.
    /// </summary>
    public async Task<bool> UpdateInProgressJob(string jobId, System.Linq.Expressions.Expression<Func<SetPropertyCalls<ScheduledJob>, SetPropertyCalls<ScheduledJob>>> updateDefinition, CancellationToken ct)
    {
        int rows = await _dbContext.ScheduledJobs
            .Where(j => j.Id == jobId && j.Status == ScheduledJobStatus.InProgress)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, ct);

        return rows > 0;
    }

    /// <summary>
    /// Matches any in-progress job with this name and tenant, whether or not it is flagged as a
    /// singleton.
    /// </summary>
    public async Task<bool> ExistsSingletonInProgress(string jobName, string tenantId, CancellationToken ct)
    {
        return await _dbContext.ScheduledJobs
            .AnyAsync(j => j.JobName == jobName &&
                           j.TenantId == tenantId &&
                           j.Status == ScheduledJobStatus.InProgress, ct);
    }

    /// <summary>
    /// Rows whose CompletedAt is NULL never satisfy the less-than comparison, so they are kept. The
    /// return value is the number of rows deleted.
    /// </summary>
    public async Task<int> DeleteCompletedOlderThan(DateTime cutoff, CancellationToken ct)
    {
        int rows = await _dbContext.ScheduledJobs
            .Where(j => (j.Status == ScheduledJobStatus.Completed || j.Status == ScheduledJobStatus.Failed) &&
                        j.CompletedAt < cutoff)
            .ExecuteTenantDeleteAsync(_tenantProvider, ct);

        return rows;
    }

    public Task<IReadOnlyList<ScheduledJob>> GetInProgressNoTtlJobs(int batchSize, CancellationToken ct)
    {
        string tenantFilter = IsMultiTenantEnabled() ? "\n  AND \"TenantId\" = @tenantId" : string.Empty;
        // TtlSeconds = 0 means no timeout, so these running jobs are never picked up by
        // GetTimedOutJobs. This query is the only one here that returns them. A job dispatched
        // within the heartbeat grace period is left to its executor, which may not have beaten yet.
        var sql = $"""
                   SELECT {AllColumns}
                   FROM scheduled_jobs
                   WHERE "Status" = 1
                     AND "TtlSeconds" = 0
                     AND "TriggeredAt" < now() - make_interval(secs => @gracePeriodSeconds){tenantFilter}
                   LIMIT @batchSize
                   FOR UPDATE SKIP LOCKED
                   """;

        // Binds the grace period from the environment. With 60 seconds, a job triggered at
        // 10:00:00 becomes eligible after 10:01:00.
        return ExecuteJobQueryAsync(sql, batchSize, ct,
            new NpgsqlParameter("gracePeriodSeconds", NpgsqlDbType.Integer) { Value = EnvironmentVariable.ExecutorHeartbeatGracePeriodSeconds });
    }

    /// <summary>
    /// Checks the same rows that UpdatePendingSingletonPayload rewrites: flagged singleton, still
    /// pending, same name and tenant.
    /// </summary>
    public async Task<bool> ExistsPendingSingleton(string jobName, string tenantId, CancellationToken ct)
    {
        return await _dbContext.ScheduledJobs
            .AnyAsync(j => j.JobName == jobName &&
                           j.TenantId == tenantId &&
                           j.IsSingleton &&
                           j.Status == ScheduledJobStatus.Pending,
                ct);
    }

    /// <summary>
    /// The affected row count is discarded, so when no pending singleton matches, nothing changes
    /// and no error is raised. LastUpdated takes the database clock, not the application clock.
    /// </summary>
    public async Task UpdatePendingSingletonPayload(string jobName, string tenantId, string payload, CancellationToken ct)
    {
        // IS NOT DISTINCT FROM lets a NULL tenant match the NULL stored in single-tenant mode,
        // where a plain equals would never match.
        const string sql = """
                           UPDATE scheduled_jobs
                           SET "Payload" = @payload::jsonb,
                               "LastUpdated" = now()
                           WHERE "JobName" = @jobName
                             AND "TenantId" IS NOT DISTINCT FROM @tenantId
                             AND "IsSingleton" = true
                             AND "Status" = 0
                           """;

        var connection = (NpgsqlConnection)_dbContext.Database.GetDbConnection();
        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        var transaction = _dbContext.Database.CurrentTransaction?.GetDbTransaction() as NpgsqlTransaction;

        await using var cmd = new NpgsqlCommand(sql, connection, transaction);
        cmd.Parameters.Add(new NpgsqlParameter("jobName", NpgsqlDbType.Text) { Value = jobName });
        cmd.Parameters.Add(new NpgsqlParameter("tenantId", NpgsqlDbType.Text) { Value = (object?)tenantId ?? DBNull.Value });
        cmd.Parameters.Add(new NpgsqlParameter("payload", NpgsqlDbType.Text) { Value = payload });

        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// AsNoTracking returns a detached entity, so changing it and calling SaveChangesAsync does not
    /// persist anything.
    /// </summary>
    public async Task<ScheduledJob?> GetById(string jobId, string? tenantId, CancellationToken ct)
    {
        // The tenant filter of the context already limits the lookup to the scope's tenant.
        return await _dbContext.ScheduledJobs.AsNoTracking().FirstOrDefaultAsync(j => j.Id == jobId, ct);
    }

    /// <summary>
    /// Returns false when the job is not in progress, so a stale retry report cannot change a job
    /// that has been re-claimed or finished.
    /// </summary>
    public async Task<bool> IncrementRetryCount(string jobId, ScheduledJobStatus status, string? errorMessage, CancellationToken ct)
    {
        // While retries are left the job goes back to Pending for the next dispatch; the last failure is final.
        var now = DateTime.UtcNow;
        // All setters in one UPDATE read the row's old values. With RetryCount 2 and MaxRetries 3,
        // the job goes back to pending with CompletedAt NULL and RetryCount 3. On the next
        // failure, 3 < 3 is false, so the given status is applied, CompletedAt is set and
        // RetryCount becomes 4.
        int rows = await _dbContext.ScheduledJobs
            .Where(j => j.Id == jobId && j.Status == ScheduledJobStatus.InProgress)
            .ExecuteAuditedUpdateAsync(
                u => u.SetProperty(x => x.Status, x => x.RetryCount < x.MaxRetries ? ScheduledJobStatus.Pending : status)
                    .SetProperty(x => x.CompletedAt, x => x.RetryCount < x.MaxRetries ? null : (DateTime?)now)
                    .SetProperty(x => x.RetryCount, x => x.RetryCount + 1)
                    .SetProperty(x => x.ErrorMessage, errorMessage),
                _tenantProvider,
                ct);

        return rows > 0;
    }

    /// <summary>
    /// Does not check the current status. The CompletionTriggered guard alone makes the switch to
    /// completed happen once, and any later call returns false.
    /// </summary>
    public async Task<bool> MarkCompletionTriggered(string jobId, CancellationToken ct)
    {
        int rows = await _dbContext.ScheduledJobs
            .Where(j => j.Id == jobId && !j.CompletionTriggered)
            .ExecuteAuditedUpdateAsync(
                u => u.SetProperty(x => x.CompletionTriggered, true)
                    .SetProperty(x => x.Status, ScheduledJobStatus.Completed)
                    .SetProperty(x => x.CompletedAt, DateTime.UtcNow),
                _tenantProvider,
                ct);

        return rows > 0;
    }

    /// <summary>
    /// Updates by id whatever the current status. ErrorMessage is stored as the reason, a colon and
    /// the message. A null retryCount or completionTriggered keeps the column's existing value,
    /// while CompletedAt is always overwritten.
    /// </summary>
    public async Task<bool> UpdateScheduledJobStatusAndResult(string jobId, ScheduledJobStatus status, string errorMessage,
        string failureReason, int maxAttempts, int? retryCount, bool? completionTriggered, CancellationToken ct)
    {
        int rows = await _dbContext.ScheduledJobs
            .Where(j => j.Id == jobId)
            .ExecuteAuditedUpdateAsync(
                u => u.SetProperty(x => x.Status, status)
                    .SetProperty(x => x.ErrorMessage, failureReason + ": " + errorMessage)
                    .SetProperty(x => x.MaxRetries, maxAttempts)
                    .SetProperty(x => x.RetryCount, x => retryCount ?? x.RetryCount)
                    .SetProperty(x => x.CompletionTriggered, x => completionTriggered ?? x.CompletionTriggered)
                    .SetProperty(x => x.CompletedAt, DateTime.UtcNow),
                _tenantProvider,
                ct);

        return rows > 0;
    }

    /// <summary>
    /// Runs inside the context's execution strategy, so a retrying strategy can replay the whole
    /// block. The operation must therefore be safe to run again. If it throws, the transaction is
    /// disposed without a commit and rolls back. The token is not passed into the operation.
    /// </summary>
    public Task<T> ExecuteInTransaction<T>(Func<Task<T>> operation, CancellationToken ct)
    {
        var strategy = _dbContext.Database.CreateExecutionStrategy();

        return strategy.ExecuteAsync(async () =>
        {
            await using var tx = await _dbContext.Database.BeginTransactionAsync(ct);
            var result = await operation();
            await tx.CommitAsync(ct);
            return result;
        });
    }

    /// <summary>
    /// Same flow as the generic overload, for operations that return no value.
    /// </summary>
    public Task ExecuteInTransaction(Func<Task> operation, CancellationToken ct)
    {
        var strategy = _dbContext.Database.CreateExecutionStrategy();

        return strategy.ExecuteAsync(async () =>
        {
            await using var tx = await _dbContext.Database.BeginTransactionAsync(ct);
            await operation();
            await tx.CommitAsync(ct);
        });
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Executes a raw SQL query that returns all columns of <c>scheduled_jobs</c> and maps
    /// each row to a <see cref="ScheduledJob"/>. Tenant ID is passed as a named parameter
    /// when multi-tenancy is enabled.
    /// </summary>
    private async Task<IReadOnlyList<ScheduledJob>> ExecuteJobQueryAsync(string sql, int batchSize, CancellationToken ct, params NpgsqlParameter[] parameters)
    {
        var connection = (NpgsqlConnection)_dbContext.Database.GetDbConnection();
        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        // Share the EF Core transaction when one is active so FOR UPDATE SKIP LOCKED locks
        // are held on the same transaction that will later mutate the row.
        var transaction = _dbContext.Database.CurrentTransaction?.GetDbTransaction() as NpgsqlTransaction;

        await using var cmd = new NpgsqlCommand(sql, connection, transaction);
        // batchSize is bound on every query, since each query has LIMIT @batchSize. Postgres
        // rejects a negative LIMIT.
        cmd.Parameters.Add(new NpgsqlParameter("batchSize", NpgsqlDbType.Integer) { Value = batchSize });
        // Extra parameters that a specific query needs, such as the grace period in
        // GetInProgressNoTtlJobs.
        cmd.Parameters.AddRange(parameters);

        if (IsMultiTenantEnabled())
        {
            cmd.Parameters.Add(new NpgsqlParameter("tenantId", NpgsqlDbType.Text)
            {
                Value = _tenantProvider.TenantId
            });
        }

        var results = new List<ScheduledJob>();
        // All rows are read into the list before the reader is disposed, so the connection is free
        // for the updates that follow, while the row locks stay held by the transaction.
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            results.Add(ReadJob(reader));
        }

        return results;
    }

    /// <summary>
    /// Maps the current row of <paramref name="reader"/> to a <see cref="ScheduledJob"/>.
    /// Columns must match <see cref="AllColumns"/>.
    /// </summary>
    private static ScheduledJob ReadJob(NpgsqlDataReader reader)
    {
        // Columns are looked up by name, so the order in AllColumns does not matter but every name
        // read here must be selected. CompletionTriggered is not selected, so jobs built here
        // carry that property's default value.
        return new ScheduledJob
        {
            Id = reader.GetString(reader.GetOrdinal("Id")),
            CallerServiceName = reader.GetString(reader.GetOrdinal("CallerServiceName")),
            JobName = reader.GetString(reader.GetOrdinal("JobName")),
            Payload = reader.GetString(reader.GetOrdinal("Payload")),
            CallbackQueue = reader.GetString(reader.GetOrdinal("CallbackQueue")),
            Status = (ScheduledJobStatus)reader.GetInt16(reader.GetOrdinal("Status")),
            RetryCount = reader.GetInt32(reader.GetOrdinal("RetryCount")),
            MaxRetries = reader.GetInt32(reader.GetOrdinal("MaxRetries")),
            TtlSeconds = reader.GetInt32(reader.GetOrdinal("TtlSeconds")),
            IsSingleton = reader.GetBoolean(reader.GetOrdinal("IsSingleton")),
            TriggeredAt = reader.IsDBNull(reader.GetOrdinal("TriggeredAt"))
                ? null
                : reader.GetDateTime(reader.GetOrdinal("TriggeredAt")),
            CompletedAt = reader.IsDBNull(reader.GetOrdinal("CompletedAt"))
                ? null
                : reader.GetDateTime(reader.GetOrdinal("CompletedAt")),
            ErrorMessage = reader.IsDBNull(reader.GetOrdinal("ErrorMessage"))
                ? null
                : reader.GetString(reader.GetOrdinal("ErrorMessage")),
            CreatedAt = reader.IsDBNull(reader.GetOrdinal("CreatedAt"))
                ? null
                : reader.GetDateTime(reader.GetOrdinal("CreatedAt")),
            LastUpdated = reader.IsDBNull(reader.GetOrdinal("LastUpdated"))
                ? null
                : reader.GetDateTime(reader.GetOrdinal("LastUpdated")),
            TenantId = reader.IsDBNull(reader.GetOrdinal("TenantId"))
                ? null
                : reader.GetString(reader.GetOrdinal("TenantId")),
        };
    }

    /// <summary>
    /// Returns <c>true</c> when multi-tenant filtering is enabled.
    /// </summary>
    private static bool IsMultiTenantEnabled() => EnvironmentVariable.MultiTenantEnabled;

    #endregion
}
