/*
 * Serilog enrichers that add properties to each log event, never replacing a property already
 * present: the ambient trace and span IDs, and a UTC timestamp string.
 */
using System.Diagnostics;
using System.Globalization;
using Serilog.Core;
using Serilog.Events;

namespace jalridex.mdcs.common;

public sealed class ActivityEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var activity = Activity.Current;
        // Events logged outside any Activity get no TraceId or SpanId.
        if (activity is null) return;
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("TraceId", activity.TraceId.ToString()));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SpanId", activity.SpanId.ToString()));
    }
}

public sealed class UtcTimestampEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Converted to UTC and formatted invariantly to whole seconds, e.g. 14:30:05.9 at UTC+2
        // becomes 12:30:05.
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("EventTimestamp",
            logEvent.Timestamp.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
    }
}
