using jalridex.mdcs.common;
using Polly;
using Polly.Retry;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// Retry policy for one storage operation, retrying on <typeparamref name="TException"/>.
/// </summary>
public interface IRemediationRetryPolicy<TException> where TException : Exception
{
    AsyncRetryPolicy CreateRetryPolicy(IEnumerable<TException> ignoredErrorCodes = null);
}

/// <summary>
/// Polly context that carries the object being worked on, for the retry log.
/// </summary>
public sealed class RemediationRetryContext(ObjectMessage objectBase) : Context
{
    public ObjectMessage ObjectBase { get; } = objectBase;
}

/// <summary>
/// Retries <see cref="EnvironmentVariable.PollyRemediationRetryCount"/> times, waiting
/// <see cref="EnvironmentVariable.PollyRemediationRetryTime"/> seconds times the attempt number.
/// </summary>
public sealed class RemediationRetryPolicy<TException> : IRemediationRetryPolicy<TException> where TException : Exception
{
    public AsyncRetryPolicy CreateRetryPolicy(IEnumerable<TException> ignoredErrorCodes = null) =>
        Policy.Handle<TException>()
            .WaitAndRetryAsync(EnvironmentVariable.PollyRemediationRetryCount,
                (count, _, _) => TimeSpan.FromSeconds(EnvironmentVariable.PollyRemediationRetryTime) * count,
                (exception, _, retryCount, context) =>
                {
                    if (context is RemediationRetryContext { ObjectBase: { } objectMessage })
                    {
                        var templateLog = objectMessage.GetLogInfo();
                        Log.Error(exception, $"Retry of {typeof(TException).Name} for object {templateLog.Template}. Retry count: {{retryCount}}", templateLog.DataObjects.Append(retryCount).ToArray());
                    }
                    else
                    {
                        Log.Error(exception, "Retry of {operation}. Retry count: {retryCount}", typeof(TException).Name, retryCount);
                    }
                    return Task.CompletedTask;
                });
}
