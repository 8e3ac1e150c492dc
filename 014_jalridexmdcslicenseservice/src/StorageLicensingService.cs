/*
 * A thin gRPC front over the user licenser: each call converts its message, delegates once and
 * returns.
 */
using Grpc.Core;
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.service;

/// <summary>gRPC StorageLicensing: user counts for a storage about to be added, and cache refresh.</summary>
public sealed class StorageLicensingService(IUserLicenser userLicenser,
    IProtoStorageMessageToStorageFactory protoStorageMessageToStorageFactory) : StorageLicensing.StorageLicensingBase
{
    public override async Task<RefreshStorageLicenseResult> RefreshStorageLicense(StorageMessage request,
        ServerCallContext context)
    {
        // The cast keeps the numeric value, so both vendor enums must number vendors alike.
        // IsRefreshed is true whenever invalidation returns without throwing.
        await userLicenser.InvalidateCache((StorageVendorType)request.StorageVendorType, context.CancellationToken)
            .ConfigureAwait(false);
        return new RefreshStorageLicenseResult { IsRefreshed = true };
    }

    public override Task<CountUsersResponse> RequestCountUsersForNewStorage(CountUsersForNewStorageRequest request,
        ServerCallContext context) =>
        userLicenser.CountUsersInStorage(protoStorageMessageToStorageFactory.Create(request), context.CancellationToken);
}
