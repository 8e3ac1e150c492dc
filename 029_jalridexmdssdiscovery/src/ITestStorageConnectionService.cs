namespace jalridex.mdss.discovery;

/// <summary>
/// Tests a storage's credentials against the storage itself.
/// </summary>
public interface ITestStorageConnectionService
{
    Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default);
}
