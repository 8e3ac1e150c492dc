/*
 * Queues a Terraform command against the EventBridge setup of an S3 storage. Handle loads the
 * storage by id and answers with a not-supported error for a missing storage or one that is not
 * AmazonS3StorageType. Otherwise it publishes a RunEventBridgeTerraformScriptEvent with the
 * storage id and the command. Success is returned once the event is published, without waiting for
 * the command to run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    class RunEventBridgeTerraformCommandHandler : IRequestHandler<RunEventBridgeTerraformScriptCommandRequest, RunEventBridgeTerraformScriptCommandResponse>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IStorageProvider _storageProvider;

        public RunEventBridgeTerraformCommandHandler(IEventBusService eventBusService, IStorageProvider storageProvider)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        }

        public async Task<RunEventBridgeTerraformScriptCommandResponse> Handle(RunEventBridgeTerraformScriptCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var storage = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
            // Unlike the clean handler, a missing storage is an error here, not a silent success.
            if (storage is not { StorageType: AmazonS3StorageType })
            {
                return new RunEventBridgeTerraformScriptCommandResponse
                {
                    Result = RestResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_EVENT_BRIDGE_NOT_SUPPORTED_FOR_THIS_STORAGE",
                    ResponseMessage = "EventBridge not supported for this storage type."
                };
            }

            // The command enum goes out as its integer value, so the sender and the consumer must
            // agree on the numbering of TerraformCommandEnum.
            await _eventBusService.Publish(new RunEventBridgeTerraformScriptEvent
            {
                StorageId = request.StorageId,
                TerraformCommand = (int)request.TerraformCommand,
            }, cancellationToken).ConfigureAwait(false); // fire and forget

            return new RunEventBridgeTerraformScriptCommandResponse
            {
                Result = RestResponse.ResultType.Success
            };
        }
    }
}
