using System.Net.Http.Headers;
using System.Text.Json;
using Serilog;

namespace jalridex.mdss.ocm;

public static class Cm10ErrorHandler
{
    private const string RetryAfterHeader = "XF-Retry-After";
    private const string RetryCountHeader = "XF-Retry-Count";

    private static readonly JsonSerializerOptions CaseInsensitiveOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Attempts to parse CM10 error response body as JSON.
    /// Returns null if the body is not valid CM10 error JSON.
    /// </summary>
    public static Cm10ErrorResponse? ParseErrorResponse(string responseBody)
    {
        // Cheap pre-check so plain-text or HTML bodies are rejected without a JSON exception; a
        // leading '[' also returns null.
        if (!responseBody.TrimStart().StartsWith('{'))
            return null;

        try
        {
            return JsonSerializer.Deserialize<Cm10ErrorResponse>(responseBody, CaseInsensitiveOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns true if the parsed CM10 error indicates the device is no longer managed.
    /// </summary>
    public static bool IsDeviceUnmanaged(Cm10ErrorResponse? error)
    {
        // A null error (unparsed body) never counts as unmanaged.
        return error?.Error == 403002;
    }

    /// <summary>
    /// Extracts the CM10 retry delay from response headers. Returns null if absent.
    /// </summary>
    public static TimeSpan? GetRetryAfter(HttpResponseHeaders headers)
    {
        if (headers.TryGetValues(RetryAfterHeader, out var values))
        {
            // Only the first header value is used; a non-integer such as "1.5" gives null rather
            // than a partial value.
            var value = values.FirstOrDefault();
            // Negative integers are not rejected, so "-5" yields a negative TimeSpan.
            if (value != null && int.TryParse(value, out var seconds))
                return TimeSpan.FromSeconds(seconds);
        }
        return null;
    }

    /// <summary>
    /// Extracts the CM10 retry count from response headers. Returns 0 if absent.
    /// </summary>
    public static int GetRetryCount(HttpResponseHeaders headers)
    {
        if (headers.TryGetValues(RetryCountHeader, out var values))
        {
            var value = values.FirstOrDefault();
            // A missing or non-integer header both give 0, so callers cannot tell them apart.
            if (value != null && int.TryParse(value, out var count))
                return count;
        }
        return 0;
    }

    /// <summary>
    /// Logs a CM10 error response with context. Attempts to parse as structured error first,
    /// falls back to raw status code + body.
    /// </summary>
    public static void LogError(string context, string serverApi, HttpResponseMessage response, string responseBody)
    {
        var cm10Error = ParseErrorResponse(responseBody);
        if (cm10Error != null)
        {
            Log.Error("{Context} CM10 error {Code}: {Desc} (server: {ServerApi})",
                context, cm10Error.Error, cm10Error.Desc, serverApi);
        }
        else
        {
            // The raw body is logged in full when it is not structured error JSON.
            Log.Error("{Context} HTTP {StatusCode} from CM10 (server: {ServerApi}): {Body}",
                context, (int)response.StatusCode, serverApi, responseBody);
        }
    }
}
