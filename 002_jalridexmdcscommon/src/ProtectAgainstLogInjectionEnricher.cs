using System.Text.RegularExpressions;
using Serilog.Core;
using Serilog.Events;

namespace jalridex.mdcs.common;

/// <summary>
/// Enriches log events by sanitizing sensitive properties to prevent log injection.
/// </summary>
public sealed partial class ProtectAgainstLogInjectionEnricher : ILogEventEnricher
{
    private static readonly string[] PropertiesToSanitize =
    [
        "RequestPath"
    ];

    /// <inheritdoc />
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        Array.ForEach(PropertiesToSanitize, (propertyName) =>
        {
            // Events without this property are left unchanged.
            if (!logEvent.Properties.TryGetValue(propertyName, out var propertyValue))
                return;

            // Only string scalars are rewritten; values of other types pass through as they are.
            if (propertyValue is ScalarValue { Value: string path })
            {
                var sanitized = ControlCharactersRegex().Replace(path, (m)
                    => $@"\u{(int)m.Value[0]:X4}");
                // With no control characters the text is unchanged, so the event is not rewritten.
                if (!string.Equals(sanitized, path, StringComparison.OrdinalIgnoreCase))
                    logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(propertyName, sanitized));
            }
        });
    }

    /// <summary>Matches ASCII control characters (C0: \x00-\x1F and DEL: \x7F).</summary>
    [GeneratedRegex(@"([\x00-\x1F\x7F])")]
    private static partial Regex ControlCharactersRegex();
}
