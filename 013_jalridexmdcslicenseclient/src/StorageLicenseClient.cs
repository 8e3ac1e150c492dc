/*
 * Each call builds its inputs fresh: a converter chosen by the storage's type and a new
 * StorageLicensing client from the factory. The remote reply is returned unchanged, and the call's
 * exceptions pass through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.client
{
    /// <summary>
    /// Client of the storage licensing service: counts the users a new storage would add to its
    /// vendor's total, and asks the service to recount a vendor after storages changed.
    /// </summary>
    public sealed class StorageLicenseClient : IStorageLicenseClient
    {
        private readonly ILicenseClientFactory _licenseClientFactory;
        private readonly IStorageToCountUsersForNewStorageRequestFactory _requestFactory;

        public StorageLicenseClient(ILicenseClientFactory licenseClientFactory, IStorageToCountUsersForNewStorageRequestFactory requestFactory)
        {
            _licenseClientFactory = licenseClientFactory ?? throw new ArgumentNullException(nameof(licenseClientFactory));
            _requestFactory = requestFactory ?? throw new ArgumentNullException(nameof(requestFactory));
        }

        public async Task<CountUsersResponse> CountUsersInStorage(Storage storage, CancellationToken cancellationToken = default)
        {
            // The converter is chosen by the storage's own type and then applied to the same
            // storage. A null storage fails on storage.StorageType before any remote call.
            var request = _requestFactory.CreateStorageToCountUsersForNewStorageRequestConverter(storage.StorageType).Convert(storage);
            // A new client is requested on every call; this class caches nothing.
            var client = _licenseClientFactory.CreateStoragesClient();

            return await client.RequestCountUsersForNewStorageAsync(request, cancellationToken: cancellationToken);
        }

        public async Task<RefreshStorageLicenseResult> RefreshStorageLicense(StorageType storageType, CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateStoragesClient();

            // The cast keeps VendorType's numeric value, so the two vendor enums must number
            // vendors alike. Only the vendor is sent, with no other storage data.
            return await client.RefreshStorageLicenseAsync(
                new StorageMessage { StorageVendorType = (StorageVendorTypeMessage)storageType.VendorType },
                cancellationToken: cancellationToken);
        }
    }
}
