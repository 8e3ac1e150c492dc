/*
 * Turns a request for an EventBridge Terraform script into an RPC over the event bus and maps the
 * reply back to a REST response. Handle first loads the storage by id. It rejects anything that is
 * not AmazonS3StorageType with a localization key, before any RPC is made. Otherwise it forwards
 * every request field, credentials included, to the RPC event and awaits the typed reply. It then
 * copies the key, message, script and storage id, and translates the RPC result through GetResult.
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
    class GenerateEventBridgeTerraformScriptCommandHandler : IRequestHandler<GenerateEventBridgeTerraformScriptCommandRequest, GenerateEventBridgeTerraformScriptCommandResponse>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IStorageProvider _storageProvider;

        public GenerateEventBridgeTerraformScriptCommandHandler(IEventBusService eventBusService, IStorageProvider storageProvider)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        }

        public async Task<GenerateEventBridgeTerraformScriptCommandResponse> Handle(GenerateEventBridgeTerraformScriptCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var storage = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
            // The property pattern fails both for a null storage and for a non-S3 type, so an
            // unknown id gets the same not-supported error.
            if (storage is not { StorageType: AmazonS3StorageType })
            {
                return new GenerateEventBridgeTerraformScriptCommandResponse
                {
                    Result = RestResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_EVENT_BRIDGE_NOT_SUPPORTED_FOR_THIS_STORAGE",
                    ResponseMessage = "EventBridge not supported for this storage type."
                };
            }

            // Unlike the plain Publish calls elsewhere, this awaits a
            // GenerateTerraformScriptRpcResponse, and every field of the reply below is read from
            // it.
            var response = await _eventBusService.PublishRpc<GenerateTerraformScriptRpcResponse>(new GenerateEventBridgeTerraformScriptRpcEvent
            {
                AccessKey = request.AccessKey,
                SecretKey = request.SecretKey,
                Region = request.Region,
                BucketName = request.BucketName,
                ApiEndpoint = request.ApiEndpoint,
                ApiValue = request.ApiValue,
                Prefix = request.Prefix,
                IsEnabled = request.IsEnabled,
                StorageId = request.StorageId,
                UseIamRole= request.UseIamRole,
                AssumeRoleArn = request.AssumeRoleArn
            }, cancellationToken).ConfigureAwait(false);

            return new GenerateEventBridgeTerraformScriptCommandResponse
            {
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage,
                Result = GetResult(response.Result),
                TerraformScript = response.TerraformScript,
                StorageId = response.StorageId
            };
        }

        /// <summary>
        /// Folds the three RPC outcomes into two REST ones: NotFound becomes Error, so the REST
        /// caller cannot tell them apart. Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private static RestResponse.ResultType GetResult(RpcResponse.ResultType rpcMessageResultType) => rpcMessageResultType switch
        {
            RpcResponse.ResultType.Success => RestResponse.ResultType.Success,
            RpcResponse.ResultType.Error or RpcResponse.ResultType.NotFound => RestResponse.ResultType.Error,
            _ => throw new ArgumentOutOfRangeException(nameof(rpcMessageResultType), rpcMessageResultType, null)
        };
    }
}
