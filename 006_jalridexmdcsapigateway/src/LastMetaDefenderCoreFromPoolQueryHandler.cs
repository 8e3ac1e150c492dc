/*
 * Answers whether a given core is the only one left in a pool. It loads every core in the pool,
 * then checks the count and the remaining core's id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal class LastMetaDefenderCoreFromPoolQueryHandler : IRequestHandler<LastMetaDefenderCoreFromPoolQueryRequest, LastMetaDefenderCoreFromPoolQueryResponse>
    {
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;

        public LastMetaDefenderCoreFromPoolQueryHandler(IMetaDefenderCoreProvider metaDefenderCoreProvider)
        {
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        }

        public async Task<LastMetaDefenderCoreFromPoolQueryResponse> Handle(LastMetaDefenderCoreFromPoolQueryRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var coresFromPool = await _metaDefenderCoreProvider.GetAllByCorePoolId(request.CorePoolId, cancellationToken)
                .ConfigureAwait(false);
            // The result is materialized once so that Count and indexing do not enumerate the
            // provider's sequence twice.
            var coresFromPoolList = coresFromPool.ToList();
            // True only when the pool holds exactly one core whose Id equals MdCoreId under
            // ordinal comparison. An empty pool, two cores, or a single different core all give
            // false; for example, pool [A] with MdCoreId A gives true.
            var isLastMdCoreFromPool = coresFromPoolList.Count == 1 && string.Equals(coresFromPoolList[0].Id, request.MdCoreId);

            return new LastMetaDefenderCoreFromPoolQueryResponse
            {
                IsLastMdCoreFromPool = isLastMdCoreFromPool
            };
        }
    }
}
