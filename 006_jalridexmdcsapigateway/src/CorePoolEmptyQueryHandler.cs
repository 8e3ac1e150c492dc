/*
 * Answers whether a core pool has no cores by asking IMetaDefenderCoreProvider for every core in
 * the pool and testing the result for any element. Handle checks cancellation, delegates to
 * IsCorePoolEmpty and wraps the boolean in a response.
 */
using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.data.layer;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public class CorePoolEmptyQueryHandler :
        IRequestHandler<CorePoolEmptyQueryRequest, CorePoolEmptyQueryResponse>
    {
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;

        public CorePoolEmptyQueryHandler(IMetaDefenderCoreProvider metaDefenderCoreProvider) =>
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));

        public async Task<CorePoolEmptyQueryResponse> Handle(CorePoolEmptyQueryRequest request, CancellationToken cancellationToken)
        {
            // Cancellation is checked before the provider call, so a request that is already
            // cancelled does no lookup.
            cancellationToken.ThrowIfCancellationRequested();

            var isEmpty = await IsCorePoolEmpty(request.CorePoolId, cancellationToken).ConfigureAwait(false);

            return new CorePoolEmptyQueryResponse { IsEmpty = isEmpty };
        }

        /// <summary>
        /// Returns true when the provider yields an empty sequence. Any throws
        /// ArgumentNullException if the provider yields null instead.
        /// </summary>
        private async Task<bool> IsCorePoolEmpty(string corePoolId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var cores = await _metaDefenderCoreProvider.GetAllByCorePoolId(corePoolId, cancellationToken).ConfigureAwait(false);

            return !cores.Any();
        }
    }
}
