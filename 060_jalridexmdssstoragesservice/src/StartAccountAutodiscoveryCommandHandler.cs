/*
 * Starts autodiscovery for an account by publishing a ProcessAccountStorageUnitsEvent that carries
 * the request's protocol, vendor, credentials and group unchanged, plus the account's current
 * storages as DTOs and the provider's tenant id. It returns Ok as soon as the publish completes,
 * without waiting for processing or checking that the account exists; exceptions propagate to the
 * caller.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

internal class StartAccountAutodiscoveryCommandHandler : IRequestHandler<StartAccountAutodiscoveryCommandRequest, StartAccountAutodiscoveryCommandResponse>
{
    private readonly IStorageRepository _storageRepository;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public StartAccountAutodiscoveryCommandHandler(IStorageRepository storageRepository, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _storageRepository = storageRepository;
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }
    public async Task<StartAccountAutodiscoveryCommandResponse> Handle(StartAccountAutodiscoveryCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storages = await _storageRepository.GetByAccountId(request.AccountId, cancellationToken);

        // Credentials are forwarded exactly as they arrive in the request; this handler neither
        // decrypts nor checks them.
        await _eventBusService.PublishProcessAccountStorageUnitsEvent(new ProcessAccountStorageUnitsEvent()
        {
            ProtocolType = request.ProtocolType,
            VendorType = request.VendorType,
            Credentials = request.Credentials,
            GroupId = request.GroupId,
            AccountId = request.AccountId,
            Storages = storages.ToDto(),
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        return new StartAccountAutodiscoveryCommandResponse()
        {
            Result = HandlerResponse.ResultType.Ok
        };
    }
}
