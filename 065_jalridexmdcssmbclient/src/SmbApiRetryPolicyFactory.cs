using jalridex.mdcs.common;
using Polly;
using SMBLibrary;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// Retries SMB calls that failed for a passing reason three times, waiting 1, 2 and 4 seconds:
/// lost or refused connections and the busy or timed-out answers below. A missing file, a denied
/// access or a failed logon fails at once.
/// </summary>
public sealed class SmbApiRetryPolicyFactory : ISmbApiRetryPolicyFactory
{
    private const int RetryCount = 3;

    private static readonly HashSet<NTStatus> TransientStatuses =
    [
        NTStatus.STATUS_SHARING_VIOLATION, NTStatus.STATUS_FILE_LOCK_CONFLICT, NTStatus.STATUS_LOCK_NOT_GRANTED,
        NTStatus.STATUS_INSUFFICIENT_RESOURCES, NTStatus.STATUS_INSUFF_SERVER_RESOURCES, NTStatus.STATUS_IO_TIMEOUT,
        NTStatus.STATUS_NETWORK_NAME_DELETED, NTStatus.STATUS_USER_SESSION_DELETED, NTStatus.STATUS_TOO_MANY_SESSIONS,
        NTStatus.STATUS_REQUEST_NOT_ACCEPTED, NTStatus.STATUS_TOO_MANY_OPENED_FILES, NTStatus.STATUS_INVALID_SMB
    ];

    private readonly bool _enableLogging;

    public SmbApiRetryPolicyFactory(bool enableLogging = false)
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
        SmbException { Status: null } => true,
        SmbException { Status: { } status } => TransientStatuses.Contains(status),
        IOException or System.Net.Sockets.SocketException or TimeoutException => true,
        _ => false
    };
}
