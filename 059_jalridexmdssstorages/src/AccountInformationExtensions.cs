/*
 * Builds a structured log template for an account, pairing its name with a "Protocol: X" string
 * made by the private helper below.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.storages;

public static class AccountInformationExtensions
{
    public static TemplateLog GetLogInfo(this AccountInformation accountInformation) =>
        new(
            "(name: {accountName}; {storageType})",
            [accountInformation.Name, accountInformation.GetAccountType()]);


    private static string GetAccountType(this AccountInformation accountInformation) =>
        $"Protocol: {accountInformation.ProtocolType}";
}
