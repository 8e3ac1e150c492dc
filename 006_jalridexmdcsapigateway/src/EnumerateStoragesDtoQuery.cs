/*
 * Lists all storages as one DTO: Execute fetches every storage from the storage provider, maps
 * each through the base class's CreateStorageDto via WhenAllThrottled with a throttle limit of 5,
 * and returns the results as Entries.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class EnumerateStoragesDtoQuery : StorageDtoQuery, IEnumerateStoragesDtoQuery
{
    public EnumerateStoragesDtoQuery(IStorageProvider storageProvider,
        ICorePoolProvider corePoolProvider) : base(storageProvider, corePoolProvider)
    {
    }

    public async Task<EnumerateStoragesDto> Execute(CancellationToken cancellationToken = default)
    {
        // Throws before any provider call if cancellation was already requested.
        cancellationToken.ThrowIfCancellationRequested();

        var storages = await StorageProvider.GetAll(cancellationToken).ConfigureAwait(false);
        var entries = await storages.WhenAllThrottled(e => CreateStorageDto(e, cancellationToken), throttleLimit: 5, cancellationToken: cancellationToken)
                                    .ConfigureAwait(false);

        return new() { Entries = entries };
    }
}
