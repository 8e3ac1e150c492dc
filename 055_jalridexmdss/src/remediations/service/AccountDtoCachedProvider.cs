/*
 * Reads an account by id, trying the cache first and falling back to a database query sent over
 * the event bus. A cache hit is stored under "Account-" plus the id, and its credentials are
 * decrypted for the current event bus tenant before it is returned. On a miss, a GetById query
 * carrying the id and tenant is published as an RPC and the reply content is deserialized into an
 * AccountDto. Any RPC result other than Success yields null, and the fetched account is returned
 * as deserialized without being written to the cache.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

internal sealed class AccountDtoCachedProvider : IReadCachedProvider<AccountDto>
{
    public AccountDtoCachedProvider(
        ICacheServiceFactory cacheServiceFactory,
        IEventBusService eventBusService,
        IServiceScopeFactory serviceScopeFactory,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _cacheServiceFactory = cacheServiceFactory;
        _eventBusService = eventBusService;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<AccountDto?> GetById(string id, CancellationToken cancellationToken)
    {
        // A new hash service is created from the factory on each call; id "42" reads key
        // "Account-42".
        var accountFromCache =
            await _cacheServiceFactory.CreateHashService().Get<AccountDto>("Account-" + id, cancellationToken);
        if (accountFromCache != null)
        {
            // Cached credentials are run through the Decrypt action with the tenant id, and the
            // field on the returned object is replaced by the result.
            string processedCredentials =
                CredentialHelper.ProcessCredentials(accountFromCache.Credentials, _serviceScopeFactory,
                    CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
            accountFromCache.Credentials = processedCredentials;
            return accountFromCache;
        }

        // The request body is the GetAccountByIdRequest serialized to a JSON element and carried
        // as the event Content.
        var eventToRequestScan = new AccountDbQueryEvent()
        {
            DbQueryType = DbQueryType.GetById,
            Content = JsonParser<GetAccountByIdRequest>.SerializeToElement(new GetAccountByIdRequest { AccountId = id }),
            TenantId = _eventBusTenantProvider.TenantId
        };
        var rpcResponse =
            await _eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(eventToRequestScan,
                cancellationToken);
        // A failed or unsuccessful reply returns null without logging, so callers cannot tell it
        // apart from a missing account.
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return null;
        }

        var result = JsonParser<AccountDto>.Deserialize(rpcResponse.Content);
        return result;
    }

    private readonly ICacheServiceFactory _cacheServiceFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
}
