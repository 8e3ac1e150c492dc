/*
 * Deletes a stored core by id through the provider and reports the outcome. Whether or not the
 * delete succeeds, the response is built by the helpers factory from the request's core and pool.
 * The two outcomes differ only in result type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using static jalridex.mdcs.api.gateway.DeleteMetaDefenderCoreCommandResponse;

namespace jalridex.mdcs.api.gateway
{
    public sealed class DeletePersistMetadefenderCoreCommandHandler : IRequestHandler<DeletePersistMetaDefenderCoreCommandRequest,
        DeletePersistMetaDefenderCoreCommandResponse>
    {
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerDtoHelpersFactory;


        public DeletePersistMetadefenderCoreCommandHandler(IMetaDefenderCoreProvider metaDefenderCoreProvider,
            IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerDtoHelpersFactory)
        {
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
            _metaDefenderCoreServerDtoHelpersFactory = metaDefenderCoreServerDtoHelpersFactory ??
                                                       throw new ArgumentNullException(nameof(metaDefenderCoreServerDtoHelpersFactory));
        }


        public async Task<DeletePersistMetaDefenderCoreCommandResponse> Handle(DeletePersistMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // request.MetaDefenderCore must be non-null; its Id is the only value the provider
            // receives.
            var deleteResult = await _metaDefenderCoreProvider
                .Delete(request.MetaDefenderCore.Id, cancellationToken)
                .ConfigureAwait(false);

            // The provider reports failure by returning false, which becomes
            // FailedToDeleteMetaDefenderCoreServer. Exceptions from the provider are not caught
            // here and propagate to the caller.
            if (!deleteResult)
            {
                return _metaDefenderCoreServerDtoHelpersFactory
                    .CreateDeletePersistMetaDefenderCoreCommandResponse(request.MetaDefenderCore, request.CorePool)
                    .GetResult(ResultType.FailedToDeleteMetaDefenderCoreServer);
            }

            // On success the same core and pool are echoed back, so callers such as auditing still
            // see what was removed.
            return _metaDefenderCoreServerDtoHelpersFactory
                .CreateDeletePersistMetaDefenderCoreCommandResponse(request.MetaDefenderCore, request.CorePool)
                .GetResult(ResultType.Success);
        }
    }
}
