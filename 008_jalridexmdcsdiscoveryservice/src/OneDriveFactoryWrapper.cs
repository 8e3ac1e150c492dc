/*
 * Chooses the OneDrive discovery class for each kind of scan: regular, real-time and single-file
 * requests each go to the matching method of the injected factory. The storage is cast to
 * OneDriveStorage and the details to OneDriveFileDiscoveryDetails, so any other types throw
 * InvalidCastException; the cancellation tokens are not used.
 */
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service
{
    // ReSharper disable once InconsistentNaming
    internal sealed class OneDriveFactoryWrapper : StorageHandler
    {
        private readonly IOneDriveDiscoveryFactory _oneDriveDiscoveryFactory;

        public OneDriveFactoryWrapper(
            IOneDriveDiscoveryFactory oneDriveDiscoveryFactory)
        {
            // A null factory fails here rather than on the first discovery request.
            _oneDriveDiscoveryFactory = oneDriveDiscoveryFactory ?? throw new System.ArgumentNullException(nameof(oneDriveDiscoveryFactory));
        }

        protected override IStorageDiscovery CreateRegularDiscovery(Storage storage, CancellationToken cancellationToken = default)
        {
            return _oneDriveDiscoveryFactory.CreateOneDriveRegularDiscovery((OneDriveStorage)storage);
        }

        protected override IStorageDiscovery CreateRealTimeDiscovery(Storage storage, CancellationToken cancellationToken = default)
        {
            return _oneDriveDiscoveryFactory.CreateOneDriveNewFilesDiscovery((OneDriveStorage)storage);
        }
        
        protected override IStorageDiscovery CreateProcessAFileDiscovery(Storage storage, FileDiscoveryDetails discoveryDetails, CancellationToken cancellationToken = default)
        {
            return _oneDriveDiscoveryFactory.CreateOneDriveProcessFileDiscovery((OneDriveStorage)storage, (microsoft.OneDriveFileDiscoveryDetails)discoveryDetails);
        }
    }
}
