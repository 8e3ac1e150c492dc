/*
 * Fetches the stored EventBridge Terraform script and its settings for a storage by asking over
 * the event bus. Handle reads the storage DTO through a query from the query factory and rejects
 * anything whose vendor is not AmazonS3. It then sends a RetrieveTerraformScriptRpcEvent. A
 * successful reply is copied into a TerraformScriptDto; any other reply passes only its result,
 * key and message through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    class GetTerraformScriptByStorageIdQueryHandler : IRequestHandler<GetTerraformScriptQueryRequest, GetTerraformScriptQueryResponse>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IQueryFactory _queryFactory;

        public GetTerraformScriptByStorageIdQueryHandler(IEventBusService eventBusService, IQueryFactory queryFactory)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
        }

        public async Task<GetTerraformScriptQueryResponse> Handle(GetTerraformScriptQueryRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var storage = await _queryFactory.GetStorageDtoQuery(request.StorageId).Execute(cancellationToken).ConfigureAwait(false);
            // Fails for a null storage, a null StorageType and any vendor other than AmazonS3; all
            // three produce the same not-supported error, before any RPC is sent.
            if (storage?.StorageType is not { VendorType: StorageVendorType.AmazonS3 })
            {
                return new GetTerraformScriptQueryResponse
                {
                    Result = GetTerraformScriptQueryResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_EVENT_BRIDGE_NOT_SUPPORTED_FOR_THIS_STORAGE",
                    ResponseMessage = "EventBridge not supported for this storage type."
                };
            }

            var response = await _eventBusService.PublishRpc<GetTerraformScriptRpcResponse>(new RetrieveTerraformScriptRpcEvent
            {
                StorageId = request.StorageId
            }, cancellationToken).ConfigureAwait(false);

            if (response.Result == GetTerraformScriptRpcResponse.ResultType.Success)
            {
                // Copies the reply field by field; IsEventBridgeEnabled lands in IsEnabled.
                // AccessKey is copied, but no SecretKey is.
                return new GetTerraformScriptQueryResponse
                {
                    Result = GetTerraformScriptQueryResponse.ResultType.Success,
                    TerraformScriptDto = new TerraformScriptDto
                    {
                        TerraformScript = response.TerraformScript,
                        StorageId = response.StorageId,
                        IsEnabled = response.IsEventBridgeEnabled,
                        Prefix = response.Prefix,
                        AssumeRoleArn = response.AssumeRoleArn,
                        Region = response.Region,
                        AccessKey = response.AccessKey,
                        BucketName = response.BucketName,
                        ApiValue = response.ApiValue,
                        ApiEndpoint = response.ApiEndpoint,
                        UseIamRole = response.UseIamRole
                    }
                };
            }

            // The cast keeps the numeric value, so the match is by position, not by name: an RPC
            // result of 2 becomes this enum's NotFound, whatever the RPC enum calls it.
            return new GetTerraformScriptQueryResponse
            {
                Result = (GetTerraformScriptQueryResponse.ResultType)response.Result,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage
            };
        }
    }
}
