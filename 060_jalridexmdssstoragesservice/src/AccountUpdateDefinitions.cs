/*
 * Builds the SetProperty chain that an EF Core bulk ExecuteUpdate uses to overwrite an account's
 * editable columns from a given AccountSql. Columns not listed keep their stored values.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.storages.service;

internal static class AccountUpdateDefinitions
{
    /// <summary>
    /// Every listed column is copied as given, so a null field in account overwrites the stored
    /// value rather than being skipped.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<AccountSql>, SetPropertyCalls<AccountSql>>> Update(AccountSql account) =>
        s => s.SetProperty(x => x.Name, account.Name)
            .SetProperty(x => x.Description, account.Description)
            .SetProperty(x => x.Credentials, account.Credentials)
            .SetProperty(x => x.ProtocolType, account.ProtocolType)
            .SetProperty(x => x.VendorType, account.VendorType)
            .SetProperty(x => x.AutoDiscovery, account.AutoDiscovery)
            .SetProperty(x => x.AutodiscoveryDestinationGroupId, account.AutodiscoveryDestinationGroupId);
}
