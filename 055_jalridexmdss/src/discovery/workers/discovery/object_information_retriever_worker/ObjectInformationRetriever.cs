/*
 * Fetches object information by RPC over the event bus. The implementation serializes the object,
 * storage and account to JSON and converts the storage's protocol type to the bus enum. It stamps
 * the current tenant id and awaits the typed reply. A null serialization result is sent as an
 * empty string, so the request fields are never null.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.remediations.service;

public interface IObjectInformationRetriever
{
    /// <exception cref="TimeoutException" />
    /// <exception cref="OperationCanceledException" />
    Task<GetObjectInformationResponse> Retrieve(NewStorage storageDto, AccountDto accountDto,
        FileBaseDto objectFile, CancellationToken cancellation = default);
}

internal sealed class ObjectInformationRetriever(
    IEventBusService eventBus,
    IEventBusTenantProvider eventBusTenantProvider
) : IObjectInformationRetriever
{
    private readonly IEventBusService _eventBus = eventBus;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;
    public async Task<GetObjectInformationResponse> Retrieve(NewStorage storageDto, AccountDto accountDto,
        FileBaseDto objectFile, CancellationToken cancellation = default)
    {
        // Fails fast if the caller has already cancelled, before any serialization or publishing.
        cancellation.ThrowIfCancellationRequested();

        // The token also flows into the RPC call; per the interface's documentation, the call can
        // end in a timeout or a cancellation exception.
        return await _eventBus.PublishRpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(
            new GetObjectInformationRpcEvent
            {
                ObjectMetadata = JsonParser<FileBaseDto>.Serialize(objectFile) ?? string.Empty,
                StorageMetadata = JsonParser<NewStorage>.Serialize(storageDto) ?? string.Empty,
                AccountMetadata = JsonParser<AccountDto>.Serialize(accountDto) ?? string.Empty,
                StorageProtocolType =
                    EnumParser.Convert<ProtocolType, StorageProtocolType>(storageDto.StorageType.ProtocolType),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellation);
    }
}
