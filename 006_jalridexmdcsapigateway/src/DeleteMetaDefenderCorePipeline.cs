/*
 * Deletes one MetaDefender Core by Id in stages. It loads the core, then its pool, asks through
 * MediatR whether it is the pool's last core, sends the persist-delete command, and on success
 * publishes a CorePoolUpdateNotification. Early exits return a failure code built by the
 * response-helper factory instead of throwing. Only GetById is called on the providers; every
 * change goes through the mediator.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteMetaDefenderCorePipeline : IDeleteMetaDefenderCorePipeline
{
    private readonly IMediator _mediator;
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerCommandResponseHelpersFactory;

    public DeleteMetaDefenderCorePipeline(
        IMediator mediator,
        ICorePoolProvider corePoolProvider,
        IMetaDefenderCoreProvider metaDefenderCoreProvider,
        IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerCommandResponseHelpersFactory)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _metaDefenderCoreProvider =
            metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _metaDefenderCoreServerCommandResponseHelpersFactory =
            metaDefenderCoreServerCommandResponseHelpersFactory ??
            throw new ArgumentNullException(nameof(metaDefenderCoreServerCommandResponseHelpersFactory));
    }

    public async Task<DeleteMetaDefenderCoreCommandResponse> Handle(
        DeleteMetaDefenderCoreCommandRequest request,
        CancellationToken cancellationToken = default)
    {
        // Checked once up front; the same token is also passed to each awaited call below.
        cancellationToken.ThrowIfCancellationRequested();

        var metaDefenderCore = await _metaDefenderCoreProvider
            .GetById(request.MetaDefenderCoreId, cancellationToken)
            .ConfigureAwait(false);

        // An unknown Id yields FailedMetadefenderCoreNotFound with null core and pool, not an
        // exception.
        if (metaDefenderCore == null)
        {
            return _metaDefenderCoreServerCommandResponseHelpersFactory
                .CreateDeletePersistMetaDefenderCoreCommandResponse(null, null)
                .GetResult(
                    DeleteMetaDefenderCoreCommandResponse.ResultType
                        .FailedMetadefenderCoreNotFound);
        }

        // A null pool is not treated as an error here; this method never produces
        // FailedCorePoolNotFound itself and passes the null on to the persist command.
        var corePool = await _corePoolProvider
            .GetById(metaDefenderCore.CorePoolId, cancellationToken)
            .ConfigureAwait(false);

        // A server added before any pool existed has none; it is deleted without the pool checks.
        // This check must run before the delete; once the record is gone the pool could be left
        // with no servers at all.
        var lastMetaDefenderCoreFromPoolResponse = corePool == null ? null : await _mediator.Send(
            new LastMetaDefenderCoreFromPoolQueryRequest()
            {
                MdCoreId = metaDefenderCore.Id,
                CorePoolId = corePool.Id
            },
            cancellationToken).ConfigureAwait(false);

        // Comparing to true makes a null response, which happens when there is no pool, count as
        // "not last", so the delete goes ahead.
        if (lastMetaDefenderCoreFromPoolResponse?.IsLastMdCoreFromPool == true)
        {
            return _metaDefenderCoreServerCommandResponseHelpersFactory
                .CreateDeletePersistMetaDefenderCoreCommandResponse(
                    metaDefenderCore,
                    corePool)
                .GetResult(DeleteMetaDefenderCoreCommandResponse.ResultType.FailedLastMdCoreFromPool);
        }

        // The persist handler's response is returned as is, so that handler decides the final
        // result code.
        var result = await _mediator.Send(
            new DeletePersistMetaDefenderCoreCommandRequest()
            {
                CorePool = corePool,
                MetaDefenderCore = metaDefenderCore
            },
            cancellationToken).ConfigureAwait(false);

        if (result.Result == DeleteMetaDefenderCoreCommandResponse.ResultType.Success)
        {
            // Uses the core's own CorePoolId rather than corePool.Id, so the notification is still
            // sent when the pool lookup returned null.
            await _mediator.Publish(
                new CorePoolUpdateNotification()
                {
                    CorePoolId = metaDefenderCore.CorePoolId
                },
                cancellationToken).ConfigureAwait(false);
        }

        // Non-success results come back without any notification.
        return result;
    }
}
