/*
 * Chooses the Box discovery variant for each kind of discovery request: regular, real-time (new
 * files) or reprocessing of one known file. It casts the generic storage, and the file details
 * where given, to their Box types before handing them to the injected factory.
 */
using jalridex.mdcs.box;

namespace jalridex.mdcs.discovery.service;

internal sealed class BoxFactoryWrapper : StorageHandler
{
    private readonly IBoxDiscoveryFactory _boxDiscoveryFactory;

    public BoxFactoryWrapper(IBoxDiscoveryFactory boxDiscoveryFactory)
    {
        _boxDiscoveryFactory =
            boxDiscoveryFactory ?? throw new ArgumentNullException(nameof(boxDiscoveryFactory));
    }

    protected override IStorageDiscovery CreateRegularDiscovery(Storage storage, CancellationToken cancellationToken = default)
    {
        // A storage that is not a BoxStorage throws InvalidCastException here; the cancellation
        // token is not used.
        return _boxDiscoveryFactory.CreateBoxRegularDiscovery((BoxStorage)storage);
    }

    protected override IStorageDiscovery CreateRealTimeDiscovery(Storage storage, CancellationToken cancellationToken = default)
    {
        return _boxDiscoveryFactory.CreateBoxNewFilesDiscovery((BoxStorage)storage);
    }

    protected override IStorageDiscovery CreateProcessAFileDiscovery(Storage storage, FileDiscoveryDetails discoveryDetails, CancellationToken cancellationToken = default)
    {
        // Both casts must hold, so the details must be BoxFileDiscoveryDetails as well.
        return _boxDiscoveryFactory.CreateBoxProcessFileDiscovery((BoxStorage)storage, (BoxFileDiscoveryDetails)discoveryDetails);
    }
}
