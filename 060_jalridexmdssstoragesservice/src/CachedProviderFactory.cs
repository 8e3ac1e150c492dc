/*
 * Builds cache-backed providers for storages and accounts from dependencies injected once into the
 * factory. Each Create call returns a new provider instance that shares the same repositories and
 * cache factory. Only the account provider receives the scope factory and event-bus tenant
 * provider, which it needs to decrypt credentials.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Caching")]
internal sealed class CachedProviderFactory : ICachedProviderFactory
{
    private readonly IStorageRepository _storageRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public CachedProviderFactory(IStorageRepository storageRepository,
        IAccountRepository accountRepository,
        ICacheServiceFactory cacheServiceFactory, IServiceScopeFactory serviceScopeFactory, IEventBusTenantProvider eventBusTenantProvider)
    {
        _storageRepository = storageRepository;
        _accountRepository = accountRepository;
        _cacheServiceFactory = cacheServiceFactory;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Returns a fresh StorageCachedProvider on every call; the factory keeps no instance.
    /// </summary>
    public ICachedProvider<NewStorage> CreateStorageCachedProvider()
    {
        return new StorageCachedProvider(_storageRepository, _cacheServiceFactory);
    }

    public ICachedProvider<AccountDto> CreateAccountCachedProvider()
    {
        return new AccountCachedProvider(_accountRepository, _cacheServiceFactory, _serviceScopeFactory, _eventBusTenantProvider);
    }
}
