/*
 * Links an SSO session id to an authentication ticket key in a cache hash service, so a later
 * lookup by session id returns that ticket key. Entries are stored under a prefixed key with an
 * absolute expiry.
 */
using jalridex.mdss.caching;

namespace jalridex.mdss.identity.service;

internal sealed class SidTicketKeyMapper(ICacheServiceFactory cacheServiceFactory) : ISidTicketKeyMapper
{
    private readonly ICacheHashService _cache = cacheServiceFactory.CreateHashService();
    private const string KeyPrefix = "SidTicketKey-";

    public async Task MapAsync(string ssoSessionId, string ticketKey, DateTimeOffset? expiresUtc)
    {
        // A blank session id or ticket key is ignored without error; a lookup with a blank id
        // returns null.
        if (string.IsNullOrWhiteSpace(ssoSessionId) || string.IsNullOrWhiteSpace(ticketKey))
        {
            return;
        }

        var entry = new MapEntry(ticketKey, expiresUtc?.Ticks);
        var key = KeyPrefix + ssoSessionId;
        // The TTL is the time left until expiresUtc, so an expiry 20 minutes ahead gives a
        // 20-minute absolute TTL. A missing or already-past expiry falls back to one hour.
        await _cache.Set(
            key,
            entry,
            new CacheOptions
            {
                ExpirationType = ExpirationType.Absolute,
                ExpirationTimeSpan = expiresUtc.HasValue && expiresUtc.Value > DateTimeOffset.UtcNow
                    ? expiresUtc.Value - DateTimeOffset.UtcNow
                    : TimeSpan.FromHours(1),
            }).ConfigureAwait(false);
    }

    public async Task<string?> GetTicketKeyAsync(string ssoSessionId)
    {
        if (string.IsNullOrWhiteSpace(ssoSessionId))
        {
            return null;
        }

        var key = KeyPrefix + ssoSessionId;
        var entry = await _cache.Get<MapEntry>(key).ConfigureAwait(false);
        return entry?.TicketKey;
    }

    /// <summary>
    /// The expiry ticks are stored with the key, but GetTicketKeyAsync reads back only TicketKey.
    /// </summary>
    private sealed record MapEntry(string TicketKey, long? ExpiresUtcTicks);
}
