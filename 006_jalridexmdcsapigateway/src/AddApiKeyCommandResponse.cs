/*
 * Outcome of adding a key. Result and ApiKey are internal, and the add handler sets ApiKey only on
 * success.
 */
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public sealed class AddApiKeyCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            FailedUserNotFound,
            FailedApiKeyAlreadyExists,
            FailedToAddApiKey
        }

        internal ResultType Result { get; init; }

        internal ApiKey? ApiKey { get; init; }
    }
}
