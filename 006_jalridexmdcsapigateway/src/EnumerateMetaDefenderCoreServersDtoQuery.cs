/*
 * Lists core servers, either all of them or only those in one pool, and turns each one into a DTO
 * through the shared converter. A pool ID that is null, empty or whitespace selects every server.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class EnumerateMetaDefenderCoreServersDtoQuery : IEnumerateMetaDefenderCoreServersDtoQuery
    {
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        private readonly string _corePoolId;

        public EnumerateMetaDefenderCoreServersDtoQuery(IMetaDefenderCoreProvider metaDefenderCoreProvider, string corePoolId)
        {
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException("metaDefenderCoreProvider");
            _corePoolId = corePoolId;
        }

        public async Task<EnumerateMetaDefenderCoreServersDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Only one provider call runs, because the conditional operator never evaluates the
            // other branch's await.
            var fetchedMetaDefenderCoreServers = string.IsNullOrWhiteSpace(_corePoolId) ?
                await _metaDefenderCoreProvider.GetAll(cancellationToken).ConfigureAwait(false) :
                await _metaDefenderCoreProvider.GetAllByCorePoolId(_corePoolId, cancellationToken).ConfigureAwait(false);

            // Select is deferred, so the conversion runs when Entries is enumerated, and runs
            // again on each enumeration.
            var metaDefenderCoreServersList = fetchedMetaDefenderCoreServers.Select(MetaDefenderToMetaDefenderDtoConverter.Convert);

            return new EnumerateMetaDefenderCoreServersDto
            {
                Entries = metaDefenderCoreServersList
            };
        }
    }
}
