using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// ApiKey is set on success and on a failed delete and holds the record before deletion.
    /// </summary>
    public sealed class DeleteApiKeyCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            FailedApiKeyNotFound,
            FailedToDeleteApiKey
        }

        internal ResultType Result { get; init; }

        internal ApiKey? ApiKey { get; init; }
    }
}
