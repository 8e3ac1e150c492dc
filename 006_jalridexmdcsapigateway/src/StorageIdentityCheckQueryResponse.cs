/*
 * Query result with one internal flag, DoesStorageAlreadyExist, settable only at init.
 */
namespace jalridex.mdcs.api.gateway
{
    public sealed class StorageIdentityCheckQueryResponse
    {
        internal bool DoesStorageAlreadyExist { get; init; }
    }
}
