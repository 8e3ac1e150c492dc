/*
 * Turns one discovered SMB object into an object-discovery-finished event and reports object
 * failures. For a found object, it builds object information through the entry handler and
 * serializes the storage's gRPC credentials and source. It pairs these with the object's path and
 * size as download information and publishes the event under the scan's ID and tenant. Failures
 * are published as a separate failed event with the given type and reason.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class ObjectDiscoveryHandler : IObjectDiscoveryHandler
{
    private readonly IObjectEntryHandler _objectEntryHandler;
    private readonly IEventBusService _eventBusService;

    public ObjectDiscoveryHandler(
        IObjectEntryHandler objectEntryHandler,
        IEventBusService eventBusService)
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task HandleDiscoveredObject(SmbObject discoveredObject, SmbStorageMessage storageMessage, ScanMessage scanMessage, ObjectDiscoveryType objectDiscoveryType, CancellationToken cancellationToken = default, string? objectId = null)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var objectInformation = _objectEntryHandler.CreateObjectInformation(discoveredObject, scanMessage.Id, objectId);
            var grpcCredentialsMessage = JsonParser<GrpcCredentialsMessage>.Serialize(storageMessage.GrpcCredentials!) ?? string.Empty;
            var grpcSourceMessage = JsonParser<GrpcSourceMessage>.Serialize(storageMessage.GrpcSource!) ?? string.Empty;
            // A null serialization falls back to an empty string, so null and blank results both
            // reach this check.
            if (string.IsNullOrWhiteSpace(grpcCredentialsMessage) || string.IsNullOrWhiteSpace(grpcSourceMessage))
            {
                throw new ObjectDiscoveryException("Unable to serialize credentials and source information");
            }
            // The size comes from the built object information, not the raw object, while the path
            // is the object's own.
            var grpcDownloadObjectInformation = new GrpcDownloadObjectInformation(discoveredObject.Path, grpcCredentialsMessage, grpcSourceMessage, objectInformation.Size)
            {
                DownloadObjectConfiguration = JsonSerializer.SerializeToElement(new { Protocol = (int)StorageProtocolType.Smb })
            };
            await _eventBusService.PublishObjectDiscoveryFinishedEvent(new ObjectDiscoveryFinishedEvent(scanMessage.Id, objectInformation, grpcDownloadObjectInformation, objectDiscoveryType) { TenantId = scanMessage.TenantId! }, null, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Any error, including the one thrown above and failures while publishing, is rethrown
            // as ObjectDiscoveryException with the cause inside; a cancellation inside the try is
            // wrapped the same way.
            throw new ObjectDiscoveryException("Unable to handle discovered object", e);
        }
    }

    public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService.PublishObjectDiscoveryFailedEvent(new ObjectDiscoveryFailedEvent(scanMessage.Id, objectDiscoveryFailedInformation, objectDiscoveryFailedType, reason) { TenantId = scanMessage.TenantId! }, cancellationToken).ConfigureAwait(false);
    }
}
