/*
 * Internal outcome of testing a storage, separating a failed storage test from a failed
 * file-existence check and a file that was not found.
 */
namespace jalridex.mdcs.api.gateway
{
    public class StorageValidationResult : RestResponse
    {
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success,

            FailedToTestStorage,
            FailedToTestIfFileExists,
            FailedFileNotFound,
        }
    }
}
