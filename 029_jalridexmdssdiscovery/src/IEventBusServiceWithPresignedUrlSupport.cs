/*
 * Extends the event bus contract with a subscription whose callback answers download-information
 * requests with a GenerateObjectDownloadInformationRpcResponse.
 */
namespace jalridex.mdss.discovery;

public interface IEventBusServiceWithPresignedUrlSupport : IEventBusService
{
    Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
}
