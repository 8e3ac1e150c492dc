using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Defines contract for logging API key actions.
/// </summary>
public interface IApiKeyLogService
{
    /// <summary>
    /// Logs the API key action.
    /// </summary>
    /// <param name="apiKey">The related API key.</param>
    /// <param name="user">The user who performed the change.</param>
    /// <param name="logAction">Log actions performed in relation with an api key change.</param>
    /// <param name="result">Result of the action(success|fail).</param>
    Task LogActionApiKey(ApiKeyDto apiKey, UserDto user, ApiKeyLogAction logAction, ApiKeyLogResult result, CancellationToken cancellationToken = default);
}
