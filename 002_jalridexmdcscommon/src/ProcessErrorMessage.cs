/*
 * Builds process error records as camelCase JSON strings, each returned as a one-item list;
 * callers give an error type and either an exception or an explicit message and details, and the
 * date is stamped in UTC when formatting runs.
 */
using System.Text.Json;

namespace jalridex.mdcs.common;

[Serializable]
public sealed class ProcessError
{
    public required int Type { get; set; }
    public required string Message { get; set; }
    public required string Details { get; set; }
    public required DateTime Date { get; set; }
}

public static class ProcessErrorMessage
{
    /// <summary>
    /// Built once at type initialisation, so its Date is fixed at that moment, not renewed at each
    /// use.
    /// </summary>
    public static readonly IList<string> InternalDiscovery =
        [InternalFormat(ProcessErrorType.Discovery, "Internal error", "Please check the logs for more details")];

    public static IList<string> Format(ProcessErrorType processErrorType, Exception exception)
    {
        // Details prefer the inner exception's message, falling back to the outer one when there
        // is no inner exception.
        var details = exception.InnerException?.Message ?? exception.Message;

        return [InternalFormat(processErrorType, exception.Message, details)];
    }

    public static IList<string> Format(ProcessErrorType processErrorType, string message, string details)
    {
        return [InternalFormat(processErrorType, message, details)];
    }

    private static string InternalFormat(ProcessErrorType discoveryErrorType, string message, string details)
    {
        var jsonError = new ProcessError
        {
            Type = (int)discoveryErrorType,
            Message = message,
            Details = details,
            Date = DateTime.UtcNow
        };
        
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        // Property names are camelCase.
        return JsonSerializer.Serialize(jsonError, options);
    }
}
