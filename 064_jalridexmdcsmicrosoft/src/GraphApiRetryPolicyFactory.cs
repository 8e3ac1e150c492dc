using jalridex.mdcs.common;
using Microsoft.Kiota.Abstractions;
using Polly;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Retries Graph calls that failed for a passing reason (throttling, server errors, network
/// faults) three times, waiting 1, 2 and 4 seconds; client errors such as 404 fail at once.
/// </summary>
public sealed class GraphApiRetryPolicyFactory : IGraphApiRetryPolicyFactory
{
    private const int RetryCount = 3;

    private static readonly HashSet<int> TransientStatusCodes = [408, 429, 500, 502, 503, 504];

    private readonly bool _enableLogging;

    public GraphApiRetryPolicyFactory(bool enableLogging = false)
    {
        _enableLogging = enableLogging;
    }

    public IAsyncPolicy CreateRetryPolicy() =>
        Policy.Handle<Exception>(IsTransient)
            .WaitAndRetryAsync(RetryCount, attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt - 1)), (exception, delay, attempt, context) =>
            {
                if (_enableLogging)
                    ServiceLogger.LogError(LoggerName.Default,
                        $"Retry {attempt}: in {delay.TotalSeconds} seconds, at {context.OperationKey}, due to: {exception.Message}");
            });

    private static bool IsTransient(Exception exception) => exception switch
    {
        ApiException apiException => TransientStatusCodes.Contains(apiException.ResponseStatusCode),
        HttpRequestException or TimeoutException => true,
        _ => false
    };
}
