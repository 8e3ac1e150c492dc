/*
 * Asks for the EventBridge Terraform environment of an S3 storage to be cleaned, by publishing an
 * event on the event bus. The handler loads the storage by id. It publishes only when the storage
 * type is AmazonS3StorageType, and it answers Success every time.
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
    class CleanEventBridgeTerraformEnvCommandHandler : IRequestHandler<CleanEventBridgeTerraformEnvCommandRequest, CleanEventBridgeTerraformEnvCommandResponse>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IStorageProvider _storageProvider;

        public CleanEventBridgeTerraformEnvCommandHandler(IEventBusService eventBusService, IStorageProvider storageProvider)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        }

        public async Task<CleanEventBridgeTerraformEnvCommandResponse> Handle(CleanEventBridgeTerraformEnvCommandRequest request, CancellationToken cancellationToken = default)
        {
            // Stops before the storage lookup if the caller has already cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            var storage = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
            // The null-conditional makes a missing storage fall through like a non-S3 one: no
            // event is published, yet the response below still reports success.
            if (storage?.StorageType is AmazonS3StorageType)
            {
                await _eventBusService.Publish(new CleanEventBridgeTerraformEnvEvent
                {
                    StorageId = request.StorageId,
                }, cancellationToken).ConfigureAwait(false); // fire and forget
            }

            // Success comes back whether or not an event was published, so the caller cannot tell
            // an unknown or non-S3 storage from a queued clean-up.
            return new CleanEventBridgeTerraformEnvCommandResponse
            {
                Result = RestResponse.ResultType.Success
            };
        }
    }
}
