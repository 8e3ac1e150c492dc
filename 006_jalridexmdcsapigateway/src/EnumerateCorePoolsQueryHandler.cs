/*
 * Lists every core pool as a DTO enriched with the storage units linked to it and with its
 * MetaDefender Core servers. Pools are processed one after another, and each awaits two lookups
 * before the next pool starts. For example, three pools cost one GetAll call plus six lookups.
 */
using MediatR;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public class EnumerateCorePoolsQueryHandler: IRequestHandler<EnumerateCorePoolsQueryRequest, EnumerateCorePoolsQueryResponse>
{
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly ICorePoolStorageUsageRetriever _corePoolStorageUsageRetriever;

    public EnumerateCorePoolsQueryHandler(ICorePoolProvider corePoolProvider, IMetaDefenderCoreProvider metaDefenderCoreProvider, ICorePoolStorageUsageRetriever corePoolStorageUsageRetriever)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _corePoolStorageUsageRetriever = corePoolStorageUsageRetriever ?? throw new ArgumentNullException(nameof(corePoolStorageUsageRetriever));
    }

    public async Task<EnumerateCorePoolsQueryResponse> Handle(EnumerateCorePoolsQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var corePools = await _corePoolProvider.GetAll(cancellationToken).ConfigureAwait(false);
        // Entries keep the order in which GetAll returned the pools. With no pools, the response
        // holds an empty list rather than null.
        var entries = new List<CorePoolDto>();

        foreach (var corePool in corePools)
        {
            var usedBy = await _corePoolStorageUsageRetriever.GetStorageUnitsLinkedByCorePool(corePool.Id, cancellationToken).ConfigureAwait(false);
            var metaDefenderCoreList = await _metaDefenderCoreProvider.GetAllByCorePoolId(corePool.Id, cancellationToken).ConfigureAwait(false);
            // Each pool gets exactly one entry, built from the pool and both lookup results.
            entries.Add(CorePoolToCorePoolDtoConverter.Convert(corePool, usedBy, metaDefenderCoreList));
        }

        return new EnumerateCorePoolsQueryResponse
        {
            Entries = entries,
        };
    }
}
