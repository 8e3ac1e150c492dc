using Microsoft.AspNetCore.Authentication.Cookies;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Cache-backed <see cref="ITicketStore"/> that maps SSO provider sessions ('sid' claim) to cookie ticket keys.
/// </summary>
internal interface ISidAwareCacheTicketStore : ITicketStore
{
    /// <summary>
    /// Exposes the mapper so logout handling can find the cookie ticket key for an SSO session id.
    /// </summary>
    ISidTicketKeyMapper GetMapper();
}
