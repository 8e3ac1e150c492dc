using Microsoft.EntityFrameworkCore;
using Npgsql;
using NpgsqlTypes;

namespace jalridex.mdss.database.common;

/// <summary>
/// The temporary text columns of the re-encryption saga: a column beside the live one is added,
/// filled row by row with the re-encrypted values, then either moved over the live column (promote)
/// or emptied (rollback), and dropped. Table and column names are the callers' constants; values,
/// ids and tenants go as parameters. A null tenant touches every row.
/// </summary>
public static class TemporaryColumnExtensions
{
    public static Task AddTemporaryColumnAsync(this DbContext context, string table, string column, CancellationToken cancellationToken = default) =>
        context.Database.ExecuteSqlRawAsync($"ALTER TABLE \"{table}\" ADD COLUMN IF NOT EXISTS \"{column}\" text NULL", cancellationToken);

    public static Task RemoveTemporaryColumnAsync(this DbContext context, string table, string column, CancellationToken cancellationToken = default) =>
        context.Database.ExecuteSqlRawAsync($"ALTER TABLE \"{table}\" DROP COLUMN IF EXISTS \"{column}\"", cancellationToken);

    public static Task<int> UpdateTemporaryColumnAsync(this DbContext context, string table, string column, object id, string? value, CancellationToken cancellationToken = default) =>
        context.Database.ExecuteSqlRawAsync($"UPDATE \"{table}\" SET \"{column}\" = @value WHERE \"Id\" = @id",
            [new NpgsqlParameter("value", NpgsqlDbType.Text) { Value = value ?? (object)DBNull.Value }, new NpgsqlParameter("id", id)], cancellationToken);

    /// <summary>
    /// Copies the temporary column over the live one where it holds a value; castType (e.g. "jsonb")
    /// converts the text for a live column of another type.
    /// </summary>
    public static Task<int> MoveColumnDataAsync(this DbContext context, string table, string sourceColumn, string targetColumn, string? castType, string? tenantId, CancellationToken cancellationToken = default)
    {
        var source = string.IsNullOrWhiteSpace(castType) ? $"\"{sourceColumn}\"" : $"\"{sourceColumn}\"::{castType}";
        return context.Database.ExecuteSqlRawAsync(
            $"UPDATE \"{table}\" SET \"{targetColumn}\" = {source} WHERE \"{sourceColumn}\" IS NOT NULL AND {TenantCondition}",
            [TenantParameter(tenantId)], cancellationToken);
    }

    public static Task<int> NullifyTempColumnAsync(this DbContext context, string table, string column, string? tenantId, CancellationToken cancellationToken = default) =>
        context.Database.ExecuteSqlRawAsync($"UPDATE \"{table}\" SET \"{column}\" = NULL WHERE {TenantCondition}",
            [TenantParameter(tenantId)], cancellationToken);

    private const string TenantCondition = "(@tenant IS NULL OR \"TenantId\" = @tenant)";

    private static NpgsqlParameter TenantParameter(string? tenantId) =>
        new("tenant", NpgsqlDbType.Text) { Value = string.IsNullOrEmpty(tenantId) ? DBNull.Value : tenantId };
}
