/*
 * Declares two SSO provider calls. One refreshes IdP tokens for a session and may yield null. The
 * other checks whether an SSO session is still valid.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

internal interface ISsoIdpTokenHelper
{
    Task<string?> TryRefreshIdpTokens(SingleSignOnProvider ssoProvider, string? accessToken, string refreshToken, string ssoSessionId, CancellationToken cancellationToken);
    Task<bool> HasValidSsoSession(SingleSignOnType ssoType, SingleSignOnProvider ssoProvider, string ssoSessionId, CancellationToken cancellationToken);
}
