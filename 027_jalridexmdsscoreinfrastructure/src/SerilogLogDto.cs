/*
 * Maps a stored log entry: an id, an audit level, the rendered text, and a properties block of
 * optional type, category, timestamp and user fields.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class SerilogLogDto
{
    public required string Id { get; set; }
    public AuditLogLevel Level { get; set; }
    public required LogPropertiesDto Properties { get; set; }
    public required string RenderedMessage { get; set; }
}

[Serializable]
public sealed class LogPropertiesDto
{
    public LogType? LogType { get; set; }

    public CategoryType? Category { get; set; }

    public DateTime? EventTimestamp { get; set; }

    public string? UserId { get; set; }

    public string? UserName { get; set; }
}
