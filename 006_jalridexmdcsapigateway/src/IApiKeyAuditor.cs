/*
 * Records an API key action together with its result; the ApiKey model and both log enums are
 * passed in.
 */
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IApiKeyAuditor
    {
        Task LogActionApiKey(ApiKey apiKey, ApiKeyLogAction logAction, ApiKeyLogResult logResult, CancellationToken cancellationToken = default);
    }
}
