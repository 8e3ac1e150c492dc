/*
 * Writes API key audit entries through the logging service, bound to the user given at
 * construction. Each call converts the key and that user into log DTOs. It maps the gateway's
 * action and result enums onto the logging client's enums, then forwards the call with the
 * cancellation token. The only state kept is the service and the user, so one instance serves any
 * number of calls.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ApiKeyAuditor : AuditorBase, IApiKeyAuditor
    {
        private readonly IApiKeyLogService _apiKeyLogService;

        internal ApiKeyAuditor(
            IApiKeyLogService apiKeyLogService,
            User currentUser) : base(currentUser)
        {
            _apiKeyLogService = apiKeyLogService ?? throw new ArgumentNullException(nameof(apiKeyLogService));
        }

        #region Implementation of IApiKeyAuditor

        public async Task LogActionApiKey(ApiKey apiKey, ApiKeyLogAction logAction, ApiKeyLogResult logResult, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _apiKeyLogService.LogActionApiKey(apiKey.ToLogDto(), CurrentUser.ToLogDto(), logAction.ToLogEnum<mdss.core.infrastructure.ApiKeyLogAction>(), logResult.ToLogEnum<mdss.core.infrastructure.ApiKeyLogResult>(), cancellationToken).ConfigureAwait(false);
        }

        #endregion
    }
}
