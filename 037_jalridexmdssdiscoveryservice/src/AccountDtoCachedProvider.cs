/*
 * Reads an account by id, trying the shared hash cache first and falling back to a database query
 * sent as an RPC over the event bus. On a cache hit, the stored credentials are decrypted for the
 * current tenant before the entry is returned. On a miss, the RPC result is deserialized and
 * returned without being written to the cache.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

internal sealed class AccountDtoCachedProvider(ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IServiceScopeFactory serviceScopeFactory,
    IEventBusTenantProvider eventBusTenantProvider)
    : IReadCachedProvider<AccountDto>
{
    private readonly ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task<AccountDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheEntry = await _cacheServiceFactory.CreateHashService().Get<AccountDto>($"Account-{id}", cancellationToken);
        if (cacheEntry != null)
        {
            var credential = cacheEntry.Credentials;
            // Decryption happens only on the cache path, and the decrypted value replaces
            // Credentials on the object just read from the cache.
            var scopedCredential = CredentialHelper.ProcessCredentials(credential, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
            
            cacheEntry.Credentials = scopedCredential;

            return cacheEntry;
        }

        var dbQueryRpcResponse = await _eventBusService.PublishAccountDbQueryRpcEvent(new AccountDbQueryEvent
        {
            DbQueryType = DbQueryType.GetById,
            Content = JsonParser<GetAccountByIdRequest>.SerializeToElement(new GetAccountByIdRequest { AccountId = id }),
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // Any result other than Success gives null, so a failed query looks the same to callers as
        // an unknown account.
        if (dbQueryRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return null;
        }

        var account = JsonParser<AccountDto>.Deserialize(dbQueryRpcResponse.Content);

        return account;
    }
}
