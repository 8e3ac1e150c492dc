/*
 * Contract for asking the licensing service for a storage's user count and for a recount of a
 * vendor's licence.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.client
{
    public interface IStorageLicenseClient
    {
        Task<CountUsersResponse> CountUsersInStorage(Storage storage, CancellationToken cancellationToken = default);
        Task<RefreshStorageLicenseResult> RefreshStorageLicense(StorageType storageType, CancellationToken cancellationToken = default);
    }
}
