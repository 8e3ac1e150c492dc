/*
 * Builds the Polly policy that retries post-actions throwing PostActionException, taking the retry
 * count and base wait from EnvironmentVariable. The wait grows linearly with the attempt number.
 * Before each wait, the callback either aborts further retries or logs the attempt, using a
 * PostActionRetryContext passed in at execution.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.post.actions.service;

public sealed class PostActionRetryPolicy : IPostActionRetryPolicy, IPolicyCreator<PostActionException>
{
    public AsyncRetryPolicy CreateRetryPolicy(IEnumerable<PostActionException>? ignoredErrorCodes = null)
    {
        int retryTime = EnvironmentVariable.PollyPostActionRetryTime;

        int retryCount = EnvironmentVariable.PollyPostActionRetryCount;

        return Policy.Handle<PostActionException>()
            .WaitAndRetryAsync(retryCount: retryCount, sleepDurationProvider: (count, _, _) =>
                GetRetryInterval(count, TimeSpan.FromSeconds(retryTime)),
                ManageRetryException);
    }

    private static TimeSpan GetRetryInterval(int count, TimeSpan fromSeconds)
    {
        // Linear backoff: with the 30-second default, attempts 1, 2 and 3 wait 30, 60 and 90
        // seconds.
        return count * fromSeconds;
    }

    private static Task ManageRetryException(Exception exception, TimeSpan timeSpan, int retryCount, Context context)
    {
        // The cast holds because the policy handles only PostActionException. Throwing here ends
        // the retries, so the caller receives OperationCanceledException instead of the original
        // error.
        if (((PostActionException)exception).ShouldNotRetry)
        {
            throw new OperationCanceledException("Should not retry");
        }

        // If a plain Context is passed, this yields null and the log line shows a blank type and
        // file.
        var postActionRetryContext = context as PostActionRetryContext;
        ServiceLogger.Log(LoggerName.PostActionService, $"Retry for {postActionRetryContext?.PostActionType} post-action of file {postActionRetryContext?.File.GetLogInfo()}. Retry count: {retryCount}", LogLevel.INF);

        return Task.CompletedTask;
    }
}

internal sealed class PostActionRetryContext : Context
{
    public models.File File { get; init; }

    public PostActionType PostActionType { get; init; }
}
