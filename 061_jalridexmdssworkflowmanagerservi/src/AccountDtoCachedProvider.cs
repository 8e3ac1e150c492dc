/*
 * Reads an account by id, first from a hash cache and otherwise through an event-bus query that
 * carries the tenant id from the injected tenant provider. A cache hit has its credentials
 * decrypted for that tenant before it is returned. A query reply is deserialized and returned as
 * is, and any non-success reply becomes null.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AccountDtoCachedProvider(
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IServiceScopeFactory serviceScopeFactory,
    IEventBusTenantProvider eventBusTenantProvider) : IReadCachedProvider<AccountDto>
{
    /// <summary>
    /// This is the only dependency checked for null; the others are used straight from the primary
    /// constructor.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));

    public async Task<AccountDto> GetById(string id, System.Threading.CancellationToken cancellationToken)
    {
        var cacheHashService = cacheServiceFactory.CreateHashService();
        // The cache key is "Account-" followed by the id, so id "42" reads the key "Account-42".
        var cachedAccount = await cacheHashService.Get<AccountDto>("Account-" + id, cancellationToken);
        if (cachedAccount != null)
        {
            var credentials = CredentialHelper.ProcessCredentials(
                cachedAccount.Credentials,
                serviceScopeFactory,
                CredentialAction.Decrypt,
                _eventBusTenantProvider.TenantId
            );

            // The decrypted credentials replace the stored ones on the object handed to the
            // caller.
            cachedAccount.Credentials = credentials;
            return cachedAccount;
        }

        var response = await eventBusService.PublishAccountDbQueryEvent(
            new AccountDbQueryEvent
            {
                DbQueryType = DbQueryType.GetById,
                Content = JsonParser<GetAccountByIdRequest>.SerializeToElement(new GetAccountByIdRequest
                {
                    AccountId = id
                }),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken
        );

        return response.Result != RpcResponse.ResultType.Success
            ? null
            : JsonParser<AccountDto>.Deserialize(response.Content);
    }
}
