/*
 * Outcome of updating a key. Result and ApiKey are internal, and the update handler sets ApiKey
 * only on success.
 */
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public sealed class UpdateApiKeyCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            FailedApiKeyNotFound,
            FailedApiKeyAlreadyExists,
            FailedToUpdateApiKey,
        }

        internal ResultType Result { get; init; }

        internal ApiKey? ApiKey { get; init; }
    }
}
