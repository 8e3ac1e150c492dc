/*
 * Holds the outcome of a storage lookup: a result code, a localization key and message, and the
 * storage when it was found.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class CheckStorageResult
{
    internal enum ResultType
    {
        Success,
        FailedStorageNotFound,
        FailedStorageNotOfTypeAmazonS3,
    }
    
    internal ResultType Result { get; init; }
    internal string ResponseKey { get; init; }
    internal string ResponseMessage { get; init; }
    internal Storage Storage { get; init; }
}
