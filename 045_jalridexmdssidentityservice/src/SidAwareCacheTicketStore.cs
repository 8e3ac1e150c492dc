using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Distributed;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Keeps SSO cookie tickets server-side in the distributed cache; each ticket whose identity carries an SSO
/// session id is also mapped from that id, so a session can be found again (token refresh, back-channel logout).
/// </summary>
internal sealed class SidAwareCacheTicketStore(IDistributedCache cache, ISidTicketKeyMapper mapper) : ISidAwareCacheTicketStore
{
    private const string KeyPrefix = "AuthSessionStore-";

    public ISidTicketKeyMapper GetMapper() => mapper;

    public async Task<string> StoreAsync(AuthenticationTicket ticket)
    {
        var key = KeyPrefix + Guid.NewGuid().ToString("N");
        await RenewAsync(key, ticket);
        return key;
    }

    public async Task RenewAsync(string key, AuthenticationTicket ticket)
    {
        var options = new DistributedCacheEntryOptions { AbsoluteExpiration = ticket.Properties.ExpiresUtc };
        await cache.SetAsync(key, TicketSerializer.Default.Serialize(ticket), options);
        var sid = ticket.Principal.FindFirst(AuthenticationConstants.ClaimSsoSessionId)?.Value ?? ticket.Principal.FindFirst("sid")?.Value;
        if (!string.IsNullOrWhiteSpace(sid))
            await mapper.MapAsync(sid, key, ticket.Properties.ExpiresUtc);
    }

    public async Task<AuthenticationTicket?> RetrieveAsync(string key)
    {
        var bytes = await cache.GetAsync(key);
        return bytes is null ? null : TicketSerializer.Default.Deserialize(bytes);
    }

    public Task RemoveAsync(string key) => cache.RemoveAsync(key);
}
