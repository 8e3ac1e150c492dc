/*
 * Validates a storage partition by sending the storage ID, the proposed partition, the existing
 * partitions, the protocol and the tenant ID as one RPC over the event bus. A failed RPC is logged
 * and turned into an OperationFailed response carrying the RPC's key and message. Otherwise the
 * RPC's IsValid verdict is returned with a Success result. The handler itself performs no checks
 * on the partition values.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.storages.service
{
    internal sealed class ValidateStoragePartitionCommandHandler : IRequestHandler<ValidateStoragePartitionCommandRequest, ValidateStoragePartitionCommandResponse>
    {
        private IEventBusService _eventBusService;
        private readonly IEventBusTenantProvider _eventBusTenantProvider;

        public ValidateStoragePartitionCommandHandler(IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
        {
            _eventBusService = eventBusService;
            _eventBusTenantProvider = eventBusTenantProvider;
        }

        public async Task<ValidateStoragePartitionCommandResponse> Handle(ValidateStoragePartitionCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var eventBusResponse = await _eventBusService.PublishValidateStoragePartitionRpcEvent(new ValidateStoragePartitionEvent
            {
                StorageId = request.StorageId, StoragePartition = request.StoragePartition,
                ExistingStoragePartitions = request.ExistingStoragePartitions,
                ProtocolType = request.ProtocolType, TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            // A failed call differs from an invalid partition: an invalid partition still returns
            // Success, with IsValid false.
            if (eventBusResponse.Result != RpcResponse.ResultType.Success)
            {
                // The partition may be null, and it then appears as empty text in this log
                // message.
                Log.Error($"Received error while validating partition for storage id {request.StorageId}, partition {request.StoragePartition}. Error: {eventBusResponse.ResponseMessage}.");
                return CreateErrorResponse(eventBusResponse);
            }

            return new ValidateStoragePartitionCommandResponse
            {
                IsValid = eventBusResponse.IsValid,
                Result = HandlerResponse.ResultType.Success
            };
        }

        private static ValidateStoragePartitionCommandResponse CreateErrorResponse(ValidateStoragePartitionRpcResponse response) => new ValidateStoragePartitionCommandResponse
        {
            Result = HandlerResponse.ResultType.OperationFailed,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage
        };
    }
}
