using System.Text.Json;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Fetches a storage's account (with its credentials) from the storages service, for the events that
/// carry no account metadata.
/// </summary>
public static class AccountLookup
{
    public static async Task<AccountMessage> GetAccount(this IEventBusService eventBusService, string accountId, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = await eventBusService.PublishRpc<AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent { TenantId = tenantId, DbQueryType = DbQueryType.GetById, Content = JsonSerializer.SerializeToElement(new { AccountId = accountId }) }, cancellationToken).ConfigureAwait(false);
        if (response.Result != eventbus.common.RpcResponse.ResultType.Success)
        {
            throw new FailedToCreateMessagesException();
        }
        return JsonParser<AccountMessage>.Deserialize(response.Content.GetRawText()) ?? throw new FailedToCreateMessagesException();
    }
}
