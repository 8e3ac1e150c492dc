/*
 * Maps stored account records to account DTOs, one at a time or as a lazy sequence. It also
 * reduces a DTO to the message that carries only its credentials. Null input yields null instead
 * of throwing.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.storages.service
{
    public static class AccountMapperExtensions
    {
        internal static AccountDto? ToDto(this AccountSql accountSql)
        {
            if (accountSql != null)
            {
                return new AccountDto
                {
                    Id = accountSql.Id,
                    Name = accountSql.Name,
                    Description = accountSql.Description,
                    AutodiscoveryDestinationGroupId = accountSql.AutodiscoveryDestinationGroupId,
                    Credentials = accountSql.Credentials,
                    ProtocolType = (StorageProtocolType)accountSql.ProtocolType,
                    VendorType = (StorageVendorType?)accountSql.VendorType,
                    AutoDiscovery = accountSql.AutoDiscovery,
                };
            }

            return null;
        }

        internal static AccountMessage? ToAccountMessage(this AccountDto accountDto)
        {
            if (accountDto != null)
            {
                return new AccountMessage()
                {
                    Credentials = accountDto.Credentials
                };
            }

            return null;
        }

        internal static IEnumerable<AccountDto> ToDto(this IEnumerable<AccountSql> accountsSql)
        {
            if (accountsSql == null)
                return null!;

            // Mapping runs lazily on enumeration. A null element becomes a null entry despite the
            // non-null element type.
            return accountsSql.Select(a => a.ToDto()!);
        }
    }
}
