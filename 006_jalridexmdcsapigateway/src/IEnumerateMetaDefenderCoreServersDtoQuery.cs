/*
 * Defines a query whose Execute takes only cancellation and returns an
 * EnumerateMetaDefenderCoreServersDto listing server entries.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateMetaDefenderCoreServersDtoQuery
    {
        Task<EnumerateMetaDefenderCoreServersDto> Execute(CancellationToken cancellationToken = default);
    }
}
