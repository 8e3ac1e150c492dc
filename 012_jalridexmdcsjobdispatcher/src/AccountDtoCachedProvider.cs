/*
 * Looks up an account by id, first from a hash cache under the key "Account-{id}" and, on a miss,
 * through an RPC database query sent over the event bus. A cache hit has its credentials decrypted
 * for the current event-bus tenant before it is returned. On a miss the RPC reply is deserialized
 * into the result, and any reply that is not a success yields null.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

using DbQueryType = jalridex.mdss.discovery.DbQueryType;
namespace jalridex.mdcs.job.dispatcher;
internal sealed class AccountDtoCachedProvider : IReadCachedProvider<AccountDto>
{
    private readonly ICacheServiceFactory _cacheFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    public AccountDtoCachedProvider(ICacheServiceFactory cacheFactory, IEventBusService eventBusService, IServiceScopeFactory serviceScopeFactory, IEventBusTenantProvider eventBusTenantProvider)
    {
        _cacheFactory = cacheFactory;
        _eventBusService = eventBusService;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<AccountDto?> GetById(string id, CancellationToken cancellationToken)
    {
        // A hash service is created from the factory on each call rather than kept in a field.
        var hashCacheService = _cacheFactory.CreateHashService();
        var cached = await hashCacheService.Get<AccountDto?>($"Account-{id}", cancellationToken);
        if (cached is not null)
        {
            // The credentials are decrypted in place on the cached object, which is then returned.
            // The tenant id from the event-bus tenant provider selects the decryption context.
            string credentialsDecrypted = CredentialHelper.ProcessCredentials(cached.Credentials, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
            cached.Credentials = credentialsDecrypted;
            return cached;
        }

        // retry from DB
        var response = await _eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent
            {
                DbQueryType = DbQueryType.GetById,
                Content = JsonParser<GetAccountByIdRequest>.SerializeToElement(new GetAccountByIdRequest
                {
                    AccountId = id
                }),
                TenantId = _eventBusTenantProvider.TenantId,
            }, cancellationToken);

        // A failed or unsuccessful RPC reply is treated the same as a missing account.
        if (response.Result != RpcResponse.ResultType.Success)
        {
            return null;
        }

        // The database result is only deserialized and returned here; it is not written back to
        // the cache.
        return JsonParser<AccountDto>.Deserialize(response.Content);
    }
}
