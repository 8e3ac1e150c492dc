namespace jalridex.mdss.identity.service;

/// <summary>
/// Maps SSO (Single Sign-On) provider session identifiers to authentication cookie ticket keys.
/// This mapping is required because IdP session identifiers (SID) are not directly derived from the authentication cookie ticket key.
/// </summary>
internal interface ISidTicketKeyMapper
{
    /// <summary>
    /// Records which cookie ticket key belongs to an SSO session id. The expiry, when given, lets
    /// the mapping lapse together with the ticket.
    /// </summary>
    Task MapAsync(string ssoSessionId, string ticketKey, DateTimeOffset? expiresUtc);

    /// <summary>
    /// Yields the current ticket key mapped with a given <paramref name="ssoSessionId"/>.
    /// </summary>
    Task<string?> GetTicketKeyAsync(string ssoSessionId);
}
