/*
 * Carries a persist outcome, Success or FailedToAddStorage, through an internal init-only Result.
 */
namespace jalridex.mdcs.api.gateway
{
    sealed class PersistStorageCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            FailedToAddStorage,
        }

        internal PersistStorageCommandResponse.ResultType Result { get; init; }
    }
}
