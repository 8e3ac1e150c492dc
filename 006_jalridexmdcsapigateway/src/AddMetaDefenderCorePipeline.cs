/*
 * Runs the add-a-core flow as a chain of MediatR requests: build a core model from the request,
 * load its pool, check for a duplicate, test the connection, then persist. Each step's outcome
 * picks a result type. Every response is built through the helpers factory, so failures still
 * carry the core and its pool. Because the duplicate check returns early, a duplicate core is
 * never test-scanned. Only a successful persist publishes a pool-update notification.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public sealed class AddMetaDefenderCorePipeline : IAddMetaDefenderCorePipeline
    {
        private readonly IMediator _mediator;
        private readonly ICorePoolProvider _corePoolProvider;
        private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerCommandResponseHelpersFactory;


        public AddMetaDefenderCorePipeline(IMediator mediator, 
            ICorePoolProvider corePoolProvider, 
            IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerCommandResponseHelpersFactory)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
            _metaDefenderCoreServerCommandResponseHelpersFactory = metaDefenderCoreServerCommandResponseHelpersFactory ?? throw new ArgumentNullException(nameof(metaDefenderCoreServerCommandResponseHelpersFactory));
        }


        public async Task<AddMetaDefenderCoreCommandResponse> Handle(AddMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The request is converted into a create command. Its response supplies the core
            // model, including CorePoolId, that every later step uses.
            var createMetadefenderCoreCommandResponse = await _mediator
                .Send(AddOrUpdateMetaDefenderCoreCommandRequestBase.ConvertToCreateMetadefenderCommandRequest(request), cancellationToken)
                .ConfigureAwait(false);

            // The pool is fetched before any branch so that every response, success or failure,
            // can include it.
            var corePool = await _corePoolProvider.GetById(createMetadefenderCoreCommandResponse.MetaDefenderCore.CorePoolId, cancellationToken)
                .ConfigureAwait(false);
            // A non-null MetaDefenderCore in the validation response means a stored core already
            // matches the new one.
            var validateSameMetadefenderCoreCommandResponse = await _mediator
                .Send(new ValidateSameMetaDefenderCoreCommandRequest
                {
                    MetaDefenderCore = createMetadefenderCoreCommandResponse.MetaDefenderCore
                }, cancellationToken)
                .ConfigureAwait(false);

            // The duplicate is rejected with FailedDuplicateCore, and no test scan or persist
            // happens.
            if (validateSameMetadefenderCoreCommandResponse.MetaDefenderCore is not null)
            {
                return CreateAddMetaDefenderCoreCommandResponse(createMetadefenderCoreCommandResponse.MetaDefenderCore, 
                    corePool,
                    AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedDuplicateCore);
            }

            // The test scan runs against the live server with the request's settings, and its
            // result type picks the add result below.
            var testMetadefenderCoreCommandResponse = await _mediator
                .Send(AddOrUpdateMetaDefenderCoreCommandRequestBase.ConvertToTestMetadefenderCoreCommandRequest(request), cancellationToken)
                .ConfigureAwait(false);

            AddMetaDefenderCoreCommandResponse addMetadefenderCoreCommandResponse;

            // FailedRuleNotFound and FailedSettingsInvalid map to add failures without storing
            // anything; only Success goes on to persistence.
            switch (testMetadefenderCoreCommandResponse.Result)
            {
                case TestMetaDefenderCoreCommandResponse.ResultType.FailedRuleNotFound:
                {
                    addMetadefenderCoreCommandResponse = CreateAddMetaDefenderCoreCommandResponse(createMetadefenderCoreCommandResponse.MetaDefenderCore,
                        corePool,
                        AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderRuleNotFound);
                    break;
                }
                case TestMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid:
                {
                    addMetadefenderCoreCommandResponse = CreateAddMetaDefenderCoreCommandResponse(createMetadefenderCoreCommandResponse.MetaDefenderCore,
                        corePool,
                        AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid);
                    break;
                }
                case TestMetaDefenderCoreCommandResponse.ResultType.Success:
                {
                    addMetadefenderCoreCommandResponse = await AddMetaDefenderCoreServer(new AddPersistMetaDefenderCoreCommandRequest
                    {
                        CorePool = corePool,
                        MetaDefenderCore = createMetadefenderCoreCommandResponse.MetaDefenderCore
                    }, cancellationToken).ConfigureAwait(false);
                    break;
                }
                // Any other test result throws instead of returning a response.
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(testMetadefenderCoreCommandResponse.Result));
                }
            }

            return addMetadefenderCoreCommandResponse;
        }

        /// <summary>
        /// Persists the core through MediatR. Only when storage reports Success does it publish a
        /// CorePoolUpdateNotification carrying the core's pool id, which leads to a pool-updated
        /// event.
        /// </summary>
        private async Task<AddMetaDefenderCoreCommandResponse> AddMetaDefenderCoreServer(AddPersistMetaDefenderCoreCommandRequest addPersistMetadefenderCoreRequest, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var addPersistMetaDefenderCoreCommandResponse = await _mediator.Send(addPersistMetadefenderCoreRequest, cancellationToken).ConfigureAwait(false);

            if (addPersistMetaDefenderCoreCommandResponse.Result == AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Success)
            {
                await _mediator.Publish(new CorePoolUpdateNotification
                {
                    CorePoolId = addPersistMetadefenderCoreRequest.MetaDefenderCore.CorePoolId
                }, cancellationToken).ConfigureAwait(false);
            }

            // The response is built from the core and pool returned by the persist step, not the
            // ones passed in, together with that step's result type.
            return CreateAddMetaDefenderCoreCommandResponse(addPersistMetaDefenderCoreCommandResponse.MetaDefenderCore,
                addPersistMetaDefenderCoreCommandResponse.CorePool,
                addPersistMetaDefenderCoreCommandResponse.Result);
        }

        /// <summary>
        /// Creates a response helper for the core and pool and asks it for the given result type.
        /// Every exit of Handle that returns a response goes through here.
        /// </summary>
        private AddMetaDefenderCoreCommandResponse CreateAddMetaDefenderCoreCommandResponse(
            MetaDefenderCore updatedMetaDefenderCore,
            CorePool corePool,
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType resultType)
        {
            return _metaDefenderCoreServerCommandResponseHelpersFactory
                .CreateAddMetaDefenderCoreCommandResponse(updatedMetaDefenderCore, corePool)
                .GetResult(resultType);
        }
    }
}
