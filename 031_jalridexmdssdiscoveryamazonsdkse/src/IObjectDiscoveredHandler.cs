/*
 * Contract for reporting how discovery of one S3 object ended, either with the listed object or
 * with failure details, a failure type and a reason.
 */
using Amazon.S3.Model;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal interface IObjectDiscoveredHandler
{
    /// <summary>
    /// The success path takes the listed S3Object together with its storage and scan; objectId is
    /// optional and defaults to null.
    /// </summary>
    Task HandleObjectDiscoveryFinished(S3Object discoveredObject, AmazonSdkStorageMessage storageMessage, ScanMessage scanMessage,
        ObjectDiscoveryType objectDiscoveryType, string? objectId = null, CancellationToken cancellationToken = default);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
        ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
}
