using System.Text.Json.Serialization;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

using Serilog.Events;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Represents a SERILOG log entry stored in the database.
/// </summary>
public sealed class SerilogLog : IAuditable, IMultiTenant
{
    /// <summary>
    /// Backing field for Timestamp, so the setter can normalise the value to UTC before it is kept.
    /// </summary>
    private DateTime _timestamp;

    /// <summary>
    /// Gets or sets the ID of the log.
    /// </summary>
    public required string Id
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the level of the log.
    /// </summary>
    public required LogEventLevel Level
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the type of the log (e.g., system, audit).
    /// </summary>
    public LogType? LogType
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the category of the log (e.g., Product Management, System Management, etc.).
    /// </summary>
    public CategoryType? Category
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the properties assigned to the log entry.
    /// </summary>
    public required LogProperties Properties
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the rendered template of the log message.
    /// </summary>
    public required string RenderedMessage
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the timestamp of the log.
    /// </summary>
    /// <remarks>
    /// Between Window and Linux (prod env), this value can have different Kind and milliseconds values,
    /// so we need to ensure this is ALWAYS in UTC, even for old Serilog entries.
    /// </remarks>
    public required DateTime Timestamp
    {
        get
        {
            return _timestamp;
        }
        set
        {
            // ToUniversalTime treats an Unspecified kind as local time and leaves a Utc value
            // unchanged, so every stored timestamp comes out as UTC whatever kind the caller
            // passed.
            _timestamp = value.ToUniversalTime();
        }
    }

    /// <summary>
    /// Gets or sets the tenant ID of the log.
    /// </summary>
    public string? TenantId
    {
        get; init;
    }

    /// <inheritdoc/>
    public DateTime? LastUpdated
    {
        get; set;
    }

    /// <inheritdoc/>
    public DateTime? CreatedAt
    {
        get; set;
    }
}

/// <summary>
/// Represents the properties of a log entry.
/// </summary>
public sealed class LogProperties
{
    /// <summary>
    /// Gets or sets the type of the log (e.g., system, audit).
    /// </summary>
    public LogType? LogType
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the category of the log (e.g., Product Management, System Management, etc.).
    /// </summary>
    public CategoryType? Category
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the EventTimestamp of the log (outside the Serilog structure).
    /// </summary>
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime? EventTimestamp
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the user id associated with the log entry.
    /// </summary>
    public string? UserId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the username associated with the log entry.
    /// </summary>
    public string? UserName
    {
        get; set;
    }
}

/// <summary>
/// Maps SerilogLog to the "logs" table, which is partitioned; LogsDropPartitionTransaction removes
/// old partitions of it.
/// </summary>
internal sealed class SerilogLogEntityTypeConfiguration : IEntityTypeConfiguration<SerilogLog>
{
    /// <inheritdoc/>
    public void Configure(EntityTypeBuilder<SerilogLog> builder)
    {
        builder.ToTable("logs");

        // The logs table is partitioned by month of Timestamp, and PostgreSQL needs the partition
        // column in the primary key.
        builder.HasKey(l => new { l.Id, l.Timestamp });

        builder.Property(l => l.Id);
        builder.Property(l => l.LogType);
        // Properties is stored as a single jsonb column, so its LogType, Category and user fields
        // are not separate columns and cannot be indexed as such here.
        builder.Property(l => l.Properties).HasColumnType("jsonb");
        builder.Property(l => l.RenderedMessage);
        // Level and Category are kept as smallint, so the filters compare them as integers rather
        // than as names.
        builder.Property(l => l.Level).HasColumnType("smallint");
        builder.Property(b => b.Category).HasColumnType("smallint");
        builder.Property(l => l.TenantId);
        builder.Property(l => l.LastUpdated).IsRequired();
        builder.Property(l => l.CreatedAt).IsRequired();

        // Paging orders by Timestamp and cleanup filters on it, so this index backs both queries.
        builder.HasIndex(l => l.Timestamp);
    }
}
