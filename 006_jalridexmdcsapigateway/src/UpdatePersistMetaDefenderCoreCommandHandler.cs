/*
 * Stores an updated core through the provider and reports the outcome. The response is built by
 * the helpers factory from the updated core and the request's pool. A false return from the
 * provider gives FailedMetaDefenderCoreError instead of Success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using static jalridex.mdcs.api.gateway.AddOrUpdateMetaDefenderCoreCommandResponse;

namespace jalridex.mdcs.api.gateway
{
    public sealed class UpdatePersistMetaDefenderCoreCommandHandler : IRequestHandler<UpdatePersistMetaDefenderCoreCommandRequest,
        UpdatePersistMetaDefenderCoreCommandResponse>
    {
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerDtoHelpersFactory;


        public UpdatePersistMetaDefenderCoreCommandHandler(IMetaDefenderCoreProvider metaDefenderCoreProvider,
            IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerDtoHelpersFactory)
        {
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
            _metaDefenderCoreServerDtoHelpersFactory = metaDefenderCoreServerDtoHelpersFactory ?? throw new ArgumentNullException(nameof(metaDefenderCoreServerDtoHelpersFactory));
        }

        public async Task<UpdatePersistMetaDefenderCoreCommandResponse> Handle(UpdatePersistMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Exceptions from the provider are not caught, so only a false return reaches the
            // failure path.
            var isUpdate = await _metaDefenderCoreProvider
                .Update(request.UpdatedMetaDefenderCore, cancellationToken)
                .ConfigureAwait(false);

            if (isUpdate)
            {
                return _metaDefenderCoreServerDtoHelpersFactory
                    .CreateUpdatePersistMetaDefenderCoreCommandResponse(request.UpdatedMetaDefenderCore, request.CorePool)
                    .GetResult(ResultType.Success);
            }

            // On failure, the updated model's Ip is replaced by the current core's Ip, or by null
            // when there is no current core. The returned response therefore shows the current
            // address rather than the newly resolved one. This changes the request's own object.
            request.UpdatedMetaDefenderCore.Ip = request.CurrentMetaDefenderCore?.Ip;

            return _metaDefenderCoreServerDtoHelpersFactory
                .CreateUpdatePersistMetaDefenderCoreCommandResponse(request.UpdatedMetaDefenderCore, request.CorePool)
                .GetResult(ResultType.FailedMetaDefenderCoreError);
        }
    }
}
