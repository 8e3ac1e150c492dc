using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Audit contract for encryption key generation. The started, completed and failed events are
/// expected as a sequence per generation run, with started first and exactly one of completed or
/// failed after it. Requests refused while a generation is running are logged with the endpoint
/// name as plain text, so that name should be stable for the log to be searchable.
/// </summary>
public interface IEncryptionLogService
{
    /// <summary>
    /// Logs the event when the key generation starts
    /// </summary>
    /// <param name="user">The user who invokes the endpoint to generate encryption keys</param>
    Task LogKeyGenerationStarted(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when the key generation is successfully generated
    /// </summary>
    /// <param name="user">The user who generated the encryption keys</param>
    Task LogKeyGenerationCompleted(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when the key generation is failed to generate
    /// </summary>
    /// <param name="user">The user who generated the encryption keys</param>
    Task LogKeyGenerationFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when an endpoint(except GenerateEncryptionKeys) called while key generation is in progress
    /// </summary>
    /// <param name="user">The user who called the endpoint</param>
    /// <param name="request">The name of the endpoint that is called</param>
    Task LogRequestCancelledEncryptionInProgress(UserDto user, string request, CancellationToken cancellationToken = default);
}
