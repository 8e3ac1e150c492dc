using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class StorageValidationRpcResponse : RpcResponse
{
    /// <summary>
    /// Defaults to Success, the first enum value, when it is not set.
    /// </summary>
    public ResultType Result { get; set; }
        
    [Serializable]
    public enum ResultType
    {
        Success,
        FailedToTestStorage,
        FailedToTestIfFileExists,
        /// <summary>
        /// This event shouldn't be distributed when returning this result because it gets cached if the file does not exist
        /// We do this to avoid requests of testing the file existence on the scanner service,
        /// because if the file does not exist and there are retries we would request the validation many times, causing high cpu usage
        /// </summary>
        FailedFileNotFound
    }
}
