/*
 * Process hands each SMB object, in the given order, to the discovery handler as a regular
 * discovery. An ObjectDiscoveryException for one object is logged with that object's details and
 * the loop moves on. Any other exception stops the batch.
 */
using jalridex.mdss.grpc.client;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// Every object found on the share is discovered, whatever its dates: a share where files are
/// dropped to be scanned.
/// </summary>
internal sealed class DiscoverAllObjectsStrategy : IDiscoveryHandlingStrategy
{
    private readonly IObjectDiscoveryHandler _objectDiscoveryHandler;

    public DiscoverAllObjectsStrategy(IObjectDiscoveryHandler objectDiscoveryHandler)
    {
        // A null handler fails at construction rather than on the first object.
        _objectDiscoveryHandler = objectDiscoveryHandler ?? throw new ArgumentNullException(nameof(objectDiscoveryHandler));
    }

    public async Task Process(IEnumerable<SmbObject> smbObjects, SmbStorageMessage storageMessage, ScanMessage scanMessage, CancellationToken cancellationToken = default)
    {
        foreach (var smbObject in smbObjects)
        {
            // Checked before each object, so cancellation stops the loop between objects by
            // throwing OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await _objectDiscoveryHandler.HandleDiscoveredObject(smbObject, storageMessage, scanMessage, ObjectDiscoveryType.Discovery, cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectDiscoveryException e)
            {
                var objectLog = smbObject.GetLogInfo();
                Log.Error(e, "Exception while processing SMB object " + objectLog.Template, objectLog.DataObjects);
            }
        }
    }
}
