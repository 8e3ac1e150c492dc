/*
 * Maps account command requests to AccountSql rows and decides when an account change needs a
 * retest. Add generates a new id, and import keeps the id carried in the request. Update lays the
 * request over the stored row, so any field left null keeps its old value. The retest check
 * compares two DTOs on id, credentials and protocol type only.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

internal static class AccountsHelper
{
    public static AccountSql CreateAddAccount(AddAccountCommandRequest addAccountRequest)
        => new()
        {
            Id = Guid.CreateVersion7().ToString(),
            Name = addAccountRequest.AccountInformation.Name,
            Description = addAccountRequest.AccountInformation.Description,
            Credentials = addAccountRequest.AccountInformation.Credentials,
            ProtocolType = addAccountRequest.AccountInformation.ProtocolType,
            VendorType = addAccountRequest.AccountInformation.VendorType,
            AutoDiscovery = addAccountRequest.AccountInformation.AutoDiscovery,
            AutodiscoveryDestinationGroupId = addAccountRequest.AccountInformation.GroupId,
        };

    public static AccountSql CreateImportAccount(ImportAccountCommandRequest importAccountRequest)
        => new()
        {
            Id = importAccountRequest.Account.Id,
            Name = importAccountRequest.Account.Name,
            Description = importAccountRequest.Account.Description,
            Credentials = importAccountRequest.Account.Credentials,
            ProtocolType = importAccountRequest.Account.ProtocolType,
            VendorType = importAccountRequest.Account.VendorType,
            AutoDiscovery = importAccountRequest.Account.AutoDiscovery,
            AutodiscoveryDestinationGroupId = importAccountRequest.Account.AutodiscoveryDestinationGroupId,
        };

    /// <summary>
    /// Only non-null request fields replace stored values, so a field cannot be cleared to null
    /// this way. Example: request Name "B" with Description null, over a stored Name "A" and
    /// Description "d", gives Name "B" and Description "d". The Id comes from the request, not from
    /// oldAccount.
    /// </summary>
    public static AccountSql CreateUpdateAccount(UpdateAccountCommandRequest updateAccountRequest, AccountSql oldAccount)
        => new()
        {
            Id = updateAccountRequest.AccountId,
            Name = updateAccountRequest.AccountInformation.Name ?? oldAccount.Name,
            Description = updateAccountRequest.AccountInformation.Description ?? oldAccount.Description,
            Credentials = updateAccountRequest.AccountInformation.Credentials ?? oldAccount.Credentials,
            ProtocolType = updateAccountRequest.AccountInformation.ProtocolType ?? oldAccount.ProtocolType,
            VendorType = updateAccountRequest.AccountInformation.VendorType ?? oldAccount.VendorType,
            AutoDiscovery = updateAccountRequest.AccountInformation.AutoDiscovery ?? oldAccount.AutoDiscovery,
            AutodiscoveryDestinationGroupId = updateAccountRequest.AccountInformation.GroupId ?? oldAccount.AutodiscoveryDestinationGroupId,
        };

    /// <summary>
    /// Returns true when the id, the credentials (compared ordinally, so case-sensitive) or the
    /// protocol type differ. A change to name, description, vendor or autodiscovery alone returns
    /// false.
    /// </summary>
    public static bool AccountUpdateRequiresReTesting(AccountDto newAccount, AccountDto oldAccount)
        => !string.Equals(newAccount.Id, oldAccount.Id, StringComparison.Ordinal)
        || !string.Equals(newAccount.Credentials, oldAccount.Credentials, StringComparison.Ordinal)
        || newAccount.ProtocolType != oldAccount.ProtocolType;
}
