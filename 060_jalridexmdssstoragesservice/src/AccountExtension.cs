/*
 * Adds a helper that turns an account DTO into a structured log template, passing the account's
 * name and ID as separate template arguments.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public static class AccountExtension
    {
        public static TemplateLog GetLogInfo(this AccountDto accountDto)
        {
            return new TemplateLog("(name: {accountName};  ID: {accountId})", accountDto.Name, accountDto.Id);
        }
    }
}
