/*
 * Reads accounts through a cache-aside path. GetById looks up the key "Account-{id}" in a hash
 * cache from the cache factory. On a miss it loads the row through the account repository,
 * converts it to an AccountDto and writes that DTO back to the cache. Both paths run the
 * credentials through CredentialHelper with the Decrypt action and the event-bus tenant id before
 * returning, so callers get decrypted credentials while the cache holds the form read from the
 * database. InvalidateEntry removes the same key, so the next read goes back to the database.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Caching")]
internal sealed class AccountCachedProvider : ICachedProvider<AccountDto>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;
    /// <summary>
    /// The scope factory and the event-bus tenant provider are used only to decrypt credentials in
    /// GetById.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    
    public AccountCachedProvider(IAccountRepository accountRepository, 
        ICacheServiceFactory cacheServiceFactory, IServiceScopeFactory serviceScopeFactory, IEventBusTenantProvider eventBusTenantProvider)
    {
        _accountRepository = accountRepository;
        _cacheServiceFactory = cacheServiceFactory;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Returns the cache service's removal result. A false result is logged with the key and raises
    /// no exception; for example, id "a1" gives "Account-a1".
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();

        bool isSuccess = await cacheHashService.RemoveCacheItem($"Account-{id}", cancellationToken);

        if (!isSuccess)
        {
            // Log error here
            Serilog.Log.Error("Failed to remove account in cache for key: {CacheKey}", $"Account-{id}");
            return false;
        }
        return true;
    }

    public async Task<AccountDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();

        var accountDtoCache = await cacheHashService.Get<AccountDto?>($"Account-{id}", cancellationToken);
        if (accountDtoCache != null)
        {
            // A cached entry is decrypted on every hit. If decryption yields null, the method
            // returns null and does not fall back to the database.
            var storageCredentialCache = CredentialHelper.ProcessCredentials(accountDtoCache.Credentials, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
            if (storageCredentialCache == null) {
                Serilog.Log.Error("Failed to decrypt credentials for account with ID {AccountId}", accountDtoCache.Id);
                return null;
            }
            accountDtoCache.Credentials = storageCredentialCache;
            return accountDtoCache;
        }
        
        // Fall back to the database if we can't obtain it from cache
        var account = await _accountRepository.GetById(id, cancellationToken);

        var accountDb = account.ToDto();
        
        // A null DTO, such as for an id with no row, is returned as null without writing to the
        // cache. For a found account, the cache write is awaited before Credentials is replaced,
        // so the stored entry is the same form the cache-hit branch decrypts.
        if (accountDb != null)
        {
            // Try to update cache
            await TryUpdateAccountCache(cacheHashService, accountDb, cancellationToken);
            // decrypt credentials
            var decryptedCredentials = CredentialHelper.ProcessCredentials(accountDb.Credentials, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
            if (decryptedCredentials == null) {
                Serilog.Log.Error("Failed to decrypt credentials for account with ID {AccountId}", accountDb.Id);
                // A decryption failure discards the database result as well, even though the
                // undecrypted DTO has already been written to the cache.
                return null;
            }
            accountDb.Credentials = decryptedCredentials;
        }

        return accountDb;
    }

    /// <summary>
    /// Writes with ExpirationType.None and logs and swallows any exception, so a cache failure does
    /// not fail the read. InvalidateEntry removes entries by the same key.
    /// </summary>
    private static async Task TryUpdateAccountCache(ICacheHashService cacheHashService, AccountDto account, CancellationToken cancellationToken)
    {
        try
        {
            await cacheHashService.Set($"Account-{account.Id}", account, new CacheOptions {ExpirationType = ExpirationType.None}, cancellationToken);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error updating cache for key: {CacheKey}", $"Account-{account.Id}");
        }
    }
}
