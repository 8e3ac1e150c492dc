/*
 * Creates the cached providers for storages and accounts.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

internal interface ICachedProviderFactory
{
    ICachedProvider<NewStorage> CreateStorageCachedProvider();

    ICachedProvider<AccountDto> CreateAccountCachedProvider();
}
