// Stands in for the sink of Serilog.Sinks.PostgreSQL (not served by the package registry): inserts each
// batch of log events as rows of the configured columns, creating the schema and table when asked to.
using Npgsql;
using NpgsqlTypes;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.PostgreSQL;

namespace Serilog
{
    public static class LoggerConfigurationPostgreSqlExtensions
    {
        public static LoggerConfiguration PostgreSQL(this LoggerSinkConfiguration sinkConfiguration,
            string connectionString,
            string tableName,
            IDictionary<string, ColumnWriterBase> columnOptions,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose,
            TimeSpan? period = null,
            IFormatProvider? formatProvider = null,
            int batchSizeLimit = 30,
            string schemaName = "",
            bool needAutoCreateTable = false,
            bool needAutoCreateSchema = false)
        {
            var sink = new PostgreSqlSink(connectionString, tableName, columnOptions, formatProvider, schemaName,
                needAutoCreateTable, needAutoCreateSchema);
            return sinkConfiguration.Sink(sink,
                new BatchingOptions { BatchSizeLimit = batchSizeLimit, BufferingTimeLimit = period ?? TimeSpan.FromSeconds(5) },
                restrictedToMinimumLevel);
        }
    }
}

namespace Serilog.Sinks.PostgreSQL
{
    internal sealed class PostgreSqlSink(string connectionString, string tableName, IDictionary<string, ColumnWriterBase> columns,
        IFormatProvider? formatProvider, string schemaName, bool needAutoCreateTable, bool needAutoCreateSchema)
        : IBatchedLogEventSink, IDisposable
    {
        private readonly NpgsqlDataSource _dataSource = NpgsqlDataSource.Create(connectionString);
        private readonly List<KeyValuePair<string, ColumnWriterBase>> _columns = columns.ToList();
        private bool _prepared;

        private string FullTableName => string.IsNullOrEmpty(schemaName) ? Quote(tableName) : $"{Quote(schemaName)}.{Quote(tableName)}";

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            await using var connection = await _dataSource.OpenConnectionAsync();
            if (!_prepared)
            {
                await CreateTableAsync(connection);
                _prepared = true;
            }

            // Each event becomes its own parameterized INSERT, and all of them are sent in one
            // batch, whereas the real Serilog.Sinks.PostgreSQL sink writes with binary COPY unless
            // its useCopy option is turned off.
            var insert = $"INSERT INTO {FullTableName} ({string.Join(", ", _columns.Select(c => Quote(c.Key)))}) " +
                         $"VALUES ({string.Join(", ", _columns.Select((_, i) => "$" + (i + 1)))})";
            await using var npgsqlBatch = new NpgsqlBatch(connection);
            foreach (var logEvent in batch)
            {
                var command = new NpgsqlBatchCommand(insert);
                foreach (var (_, writer) in _columns)
                    command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = writer.DbType, Value = writer.GetValue(logEvent, formatProvider) ?? DBNull.Value });
                npgsqlBatch.BatchCommands.Add(command);
            }

            await npgsqlBatch.ExecuteNonQueryAsync();
        }

        public Task OnEmptyBatchAsync() => Task.CompletedTask;

        private async Task CreateTableAsync(NpgsqlConnection connection)
        {
            if (needAutoCreateSchema && !string.IsNullOrEmpty(schemaName))
                await ExecuteAsync(connection, $"CREATE SCHEMA IF NOT EXISTS {Quote(schemaName)}");
            if (needAutoCreateTable)
                await ExecuteAsync(connection,
                    $"CREATE TABLE IF NOT EXISTS {FullTableName} ({string.Join(", ", _columns.Select(c => $"{Quote(c.Key)} {SqlType(c.Value.DbType)}"))})");
        }

        private static async Task ExecuteAsync(NpgsqlConnection connection, string sql)
        {
            await using var command = new NpgsqlCommand(sql, connection);
            await command.ExecuteNonQueryAsync();
        }

        private static string SqlType(NpgsqlDbType type) => type switch
        {
            NpgsqlDbType.Timestamp => "timestamp",
            NpgsqlDbType.TimestampTz => "timestamp with time zone",
            NpgsqlDbType.Smallint => "smallint",
            NpgsqlDbType.Bigint => "bigint",
            _ => type.ToString().ToLowerInvariant()
        };

        private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        public void Dispose() => _dataSource.Dispose();
    }
}
