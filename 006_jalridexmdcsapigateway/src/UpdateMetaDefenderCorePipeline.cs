/*
 * Updates a stored MetaDefender Core in a fixed order. It loads the current record, rebuilds the
 * core from the request through the create command, loads the target pool, rejects duplicates, and
 * tests the new settings against the server. It then skips the write if nothing changed, otherwise
 * sends the persist-update command and publishes a CorePoolUpdateNotification on success. Each
 * outcome is wrapped by the response-helper factory with a result code. On the failure paths, the
 * rebuilt core's Ip is replaced with the stored one before it is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class UpdateMetaDefenderCorePipeline : IUpdateMetaDefenderCorePipeline
{
    private readonly IMediator _mediator;
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerCommandResponseHelpersFactory;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;

    public UpdateMetaDefenderCorePipeline(
        IMediator mediator,
        ICorePoolProvider corePoolProvider,
        IMetaDefenderCoreProvider metaDefenderCoreProvider,
        IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerCommandResponseHelpersFactory)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _metaDefenderCoreProvider =
            metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _metaDefenderCoreServerCommandResponseHelpersFactory = metaDefenderCoreServerCommandResponseHelpersFactory ??
                                                          throw new ArgumentNullException(nameof(metaDefenderCoreServerCommandResponseHelpersFactory));
    }

    public async Task<UpdateMetaDefenderCoreCommandResponse> Handle(UpdateMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A null result for an unknown Id is not rejected here; later steps read it with ?. and
        // hand it on to the comparer and the persist request.
        var currentMetaDefenderCore = await _metaDefenderCoreProvider.GetById(request.Id, cancellationToken).ConfigureAwait(false);
        // The core is rebuilt from request values alone and then stamped with request.Id.
        var updatedMetaDefenderCore = await CreateUpdatedMetaDefenderCore(request, cancellationToken).ConfigureAwait(false);

        // The pool is looked up by the rebuilt core's CorePoolId, so responses and the persist
        // step use the pool named by the new values, not the old one.
        var corePool = await _corePoolProvider
            .GetById(updatedMetaDefenderCore.CorePoolId, cancellationToken)
            .ConfigureAwait(false);

        var isDuplicateResponse = await _mediator
            .Send(new ValidateSameMetaDefenderCoreCommandRequest() { MetaDefenderCore = updatedMetaDefenderCore },
                cancellationToken).ConfigureAwait(false);

        // Only a match with a different Id fails. A null match, or a match whose Id equals the
        // updated one, lets the update continue. Example: match "a" against updated "b" gives
        // false, which returns FailedDuplicateCore.
        if (isDuplicateResponse.MetaDefenderCore?.Id.Equals(updatedMetaDefenderCore.Id) == false)
        {
            // The rebuilt core is what the response reports, so it gets the stored Ip, which is
            // null when there is no record.
            updatedMetaDefenderCore.Ip = currentMetaDefenderCore?.Ip;
            return CreateUpdateMetaDefenderCoreCommandResponse(
                updatedMetaDefenderCore,
                corePool,
                UpdateMetaDefenderCoreCommandResponse.ResultType.FailedDuplicateCore);
        }

        // The test is built from the raw request fields, not from the rebuilt core.
        var testResult = await _mediator
            .Send(AddOrUpdateMetaDefenderCoreCommandRequestBase.ConvertToTestMetadefenderCoreCommandRequest(request),
                cancellationToken)
            .ConfigureAwait(false);


        switch (testResult.Result)
        {
            case TestMetaDefenderCoreCommandResponse.ResultType.FailedRuleNotFound:
                updatedMetaDefenderCore.Ip = currentMetaDefenderCore?.Ip;
                return CreateUpdateMetaDefenderCoreCommandResponse(
                    updatedMetaDefenderCore,
                    corePool,
                    UpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderRuleNotFound);
            case TestMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid:
                updatedMetaDefenderCore.Ip = currentMetaDefenderCore?.Ip;
                return CreateUpdateMetaDefenderCoreCommandResponse(
                    updatedMetaDefenderCore,
                    corePool,
                    UpdateMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid);
            case TestMetaDefenderCoreCommandResponse.ResultType.Success:

                // On the Unchanged path nothing is persisted or published, and Ip is not copied
                // from the stored record.
                var comparer = new MetaDefenderEqualityComparer(MetaDefenderEqualityStrategy.ByAllFields);
                if (comparer.Equals(currentMetaDefenderCore, updatedMetaDefenderCore))
                {
                    return CreateUpdateMetaDefenderCoreCommandResponse(
                        updatedMetaDefenderCore,
                        corePool,
                        UpdateMetaDefenderCoreCommandResponse.ResultType.Unchanged);
                }

                // The persist handler receives both the old and the new versions together with the
                // new pool.
                var updatePersistMetaDefenderCoreRequest = new UpdatePersistMetaDefenderCoreCommandRequest
                {
                    UpdatedMetaDefenderCore = updatedMetaDefenderCore,
                    CurrentMetaDefenderCore = currentMetaDefenderCore,
                    CorePool = corePool
                };

                var updateResponse = await UpdateMetaDefenderCoreServer(
                    updatePersistMetaDefenderCoreRequest,
                    cancellationToken)
                    .ConfigureAwait(false);

                return updateResponse;

            // Reached only for a ResultType value outside the three defined members, such as a
            // cast integer.
            default:
                throw new ArgumentOutOfRangeException(nameof(testResult.Result));
        }
    }

    /// <summary>
    /// Throws NullReferenceException if the create handler's response holds no core, because its Id
    /// is written without a check.
    /// </summary>
    private async Task<MetaDefenderCore> CreateUpdatedMetaDefenderCore(UpdateMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var createMetaDefenderRequest = AddOrUpdateMetaDefenderCoreCommandRequestBase.ConvertToCreateMetadefenderCommandRequest(request);
        var createMetaDefenderResponse = await _mediator.Send(createMetaDefenderRequest, cancellationToken).ConfigureAwait(false);

        var metaDefenderCore = createMetaDefenderResponse.MetaDefenderCore;
        metaDefenderCore.Id = request.Id;

        return metaDefenderCore;
    }

    /// <summary>
    /// A thin wrapper so every exit builds its response the same way, from the core, the pool and a
    /// result code.
    /// </summary>
    private UpdateMetaDefenderCoreCommandResponse CreateUpdateMetaDefenderCoreCommandResponse(
        MetaDefenderCore updatedMetaDefenderCore,
        CorePool corePool,
        UpdateMetaDefenderCoreCommandResponse.ResultType resultType)
    {
        return _metaDefenderCoreServerCommandResponseHelpersFactory
            .CreateUpdateMetaDefenderCoreCommandResponse(
                updatedMetaDefenderCore, corePool).GetResult(resultType);
    }

    /// <summary>
    /// The persist result is mapped back through the helper with the updated core and pool, so the
    /// caller gets a fresh response rather than the persist handler's object. Only Success
    /// publishes the notification, using the updated core's pool Id.
    /// </summary>
    private async Task<UpdateMetaDefenderCoreCommandResponse> UpdateMetaDefenderCoreServer(UpdatePersistMetaDefenderCoreCommandRequest updatePersistMetadefenderCoreRequest, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var updatePersistMetaDefenderCoreCommandResponse = await _mediator
            .Send(updatePersistMetadefenderCoreRequest, cancellationToken).ConfigureAwait(false);

        if (updatePersistMetaDefenderCoreCommandResponse.Result == UpdateMetaDefenderCoreCommandResponse.ResultType
                .Success)
        {
            await _mediator.Publish(
                      new CorePoolUpdateNotification()
                      {
                          CorePoolId = updatePersistMetadefenderCoreRequest.UpdatedMetaDefenderCore.CorePoolId
                      },
                      cancellationToken)
                  .ConfigureAwait(false);
        }

        return CreateUpdateMetaDefenderCoreCommandResponse(
            updatePersistMetadefenderCoreRequest.UpdatedMetaDefenderCore,
            updatePersistMetadefenderCoreRequest.CorePool,
            updatePersistMetaDefenderCoreCommandResponse.Result);
    }
}
