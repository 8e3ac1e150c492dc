/*
 * Handles a MediatR request to list what one storage holds by sending it as an RPC event over the
 * event bus. It loads the storage record from the repository, fetches its account through the
 * cached provider, and checks that the storage's protocol type is enabled. It then builds an event
 * carrying the account credentials, the serialized storage, the caller's content and the tenant
 * id. The RPC reply's result, key and message are copied into the response, and items are passed
 * on only when the reply reports success.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;
internal sealed class EnumerateStorageContentCommandHandler : IRequestHandler<EnumerateStorageContentCommandRequest, EnumerateStorageContentCommandResponse>
{
    private readonly IEventBusService _eventBusService;
    private readonly IStorageRepository _storageRepository;
    private readonly ICachedProvider<AccountDto> _accountCachedProvider;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public EnumerateStorageContentCommandHandler(IEventBusService eventBusService, IStorageRepository storageRepository, ICachedProvider<AccountDto> accountCachedProvider, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventBusService = eventBusService;
        _storageRepository = storageRepository;
        _accountCachedProvider = accountCachedProvider;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<EnumerateStorageContentCommandResponse> Handle(EnumerateStorageContentCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A missing storage ends the handler here with a Failed response, before any account
        // lookup or event is sent.
        StorageSql? storageSql = await _storageRepository.GetById(request.StorageId, cancellationToken);
        if (storageSql is null)
        {
            return new EnumerateStorageContentCommandResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_USERS_FAILED_STORAGE_NOT_FOUND",
                ResponseMessage = "We were unable to find this storage. Please make sure a valid connection exists"
            };
        }

        var accountDto = await _accountCachedProvider.GetById(storageSql.AccountId, cancellationToken);
        // A missing account returns the same key and message as a missing storage, so callers
        // cannot tell the two cases apart.
        if (accountDto is null)
        {
            return new EnumerateStorageContentCommandResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_USERS_FAILED_STORAGE_NOT_FOUND",
                ResponseMessage = "We were unable to find this storage. Please make sure a valid connection exists"
            };
        }

        // A C# enum cast does not check that the stored integer is a defined member, so the
        // enabled check below is the only gate on this value.
        ProtocolType protocolType = (ProtocolType)storageSql.ProtocolType;

        if (!protocolType.IsProtocolTypeEnabled())
        {
            return new EnumerateStorageContentCommandResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED",
                ResponseMessage = "Unable to perform action. The requested storage type is not enabled."
            };
        }

        // The storage goes out as a JSON string of its DTO, or as an empty string if serialization
        // yields null. The request's Content is passed through unchanged.
        var enumerateStorageContentEvent = new EnumerateStorageContentEvent
        {
            AccountMessage = new AccountMessage { Credentials = accountDto.Credentials },
            ProtocolType = protocolType,
            Storage = mdcs.common.JsonParser<NewStorage>.Serialize(storageSql.ToDto()) ?? string.Empty,
            Content = request.Content,
            TenantId = _eventBusTenantProvider.TenantId
        };
        var rpcResponse = await _eventBusService.PublishEnumerateStorageContentRpcEvent(enumerateStorageContentEvent, cancellationToken);

        var response = new EnumerateStorageContentCommandResponse
        {
            Result = (HandlerResponse.ResultType)rpcResponse.Result,
            ResponseKey = rpcResponse.ResponseKey,
            ResponseMessage = rpcResponse.ResponseMessage,
            ContentCollection = rpcResponse.Result == RpcResponse.ResultType.Success ? rpcResponse.ContentCollection : null
        };

        return response;
    }
}
