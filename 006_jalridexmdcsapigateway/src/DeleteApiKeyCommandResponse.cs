using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// ApiKey is set only on success and holds the record before deletion.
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
