// Stands in for the column writers of Serilog.Sinks.PostgreSQL (not served by the package registry):
// each one takes one column's value from a log event.
using System.Globalization;
using NpgsqlTypes;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Serilog.Sinks.PostgreSQL;

public abstract class ColumnWriterBase(NpgsqlDbType dbType)
{
    public NpgsqlDbType DbType { get; } = dbType;

    public abstract object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null);
}

public enum PropertyWriteMethod
{
    Raw,
    ToString,
    Json
}

/// <summary>The value of one property of the event; null when the event lacks it.</summary>
public class SinglePropertyColumnWriter(string name, PropertyWriteMethod writeMethod = PropertyWriteMethod.ToString,
    NpgsqlDbType dbType = NpgsqlDbType.Text, string? format = null) : ColumnWriterBase(dbType)
{
    public string Name { get; } = name;

    public override object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null)
    {
        if (!logEvent.Properties.TryGetValue(Name, out var value))
            return null;

        return writeMethod switch
        {
            PropertyWriteMethod.Raw => value is ScalarValue scalar ? scalar.Value : value.ToString(format, formatProvider),
            PropertyWriteMethod.Json => Json(value),
            _ => value.ToString(format, formatProvider)
        };
    }

    private static string Json(LogEventPropertyValue value)
    {
        using var writer = new StringWriter(CultureInfo.InvariantCulture);
        new JsonValueFormatter(null).Format(value, writer);
        return writer.ToString();
    }
}

public class TimestampColumnWriter(NpgsqlDbType dbType = NpgsqlDbType.TimestampTz) : ColumnWriterBase(dbType)
{
    public override object GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) =>
        DbType == NpgsqlDbType.Timestamp ? logEvent.Timestamp.DateTime : logEvent.Timestamp.UtcDateTime;
}

public class LevelColumnWriter(bool renderAsText = false, NpgsqlDbType dbType = NpgsqlDbType.Integer) : ColumnWriterBase(dbType)
{
    public override object GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) =>
        renderAsText ? logEvent.Level.ToString() : (int)logEvent.Level;
}

public class RenderedMessageColumnWriter(NpgsqlDbType dbType = NpgsqlDbType.Text) : ColumnWriterBase(dbType)
{
    public override object GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) =>
        logEvent.RenderMessage(formatProvider);
}

/// <summary>All properties of the event as one JSON object, property name to value.</summary>
public class PropertiesColumnWriter(NpgsqlDbType dbType = NpgsqlDbType.Jsonb) : ColumnWriterBase(dbType)
{
    public override object GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null)
    {
        using var writer = new StringWriter(CultureInfo.InvariantCulture);
        new JsonValueFormatter(null).Format(new StructureValue(logEvent.Properties.Select(p => new LogEventProperty(p.Key, p.Value))), writer);
        return writer.ToString();
    }
}
