/*
 * Holds a Serilog message template with its arguments and renders it to text through the static
 * Log's template binder, without writing any log event.
 */
using System.Collections.ObjectModel;
using Serilog;
using Serilog.Events;

namespace jalridex.mdcs.common;

public sealed class TemplateLog
{
    public TemplateLog(string template, params IEnumerable<object> dataObjects)
    {
        Template = template ?? throw new ArgumentNullException(nameof(template));
        // Copied to an array once, so later changes to the source sequence do not alter what is
        // rendered.
        DataObjects = dataObjects.ToArray();
    }

    public string Template { get; }
    public object[] DataObjects { get; }

    public void Deconstruct(out string template, out object[] dataObjects) => (template, dataObjects) = (Template, DataObjects);
}

public static class TemplateLogExtensions
{
    public static string GetRenderedMessage(this TemplateLog templateLog)
    {
        var bindResult = Log.BindMessageTemplate(templateLog.Template, templateLog.DataObjects, out var parsedTemplate,
            out var boundProperties);

        // Returns an empty string when binding fails or yields nothing, so callers never receive
        // null.
        if (parsedTemplate is null || boundProperties is null)
            return string.Empty;

        if (!bindResult)
            return string.Empty;

        var readOnlyDictionary = new ReadOnlyDictionary<string, LogEventPropertyValue>(boundProperties
            .ToDictionary(static o => o.Name,
                static v => v.Value));

        return parsedTemplate.Render(
            readOnlyDictionary);
    }
}
