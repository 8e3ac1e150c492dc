/*
 * Validates and refreshes the OpenID Connect tokens of an SSO session. HasValidSsoSession finds
 * the session's cookie ticket through the ticket store's session-id mapper and tests the stored
 * access token against the provider's UserInfo endpoint. If the provider refuses it,
 * HasValidSsoSession falls back to TryRefreshIdpTokens, which asks the provider for new tokens and
 * writes them back into that same ticket.
 */
using Microsoft.AspNetCore.Authentication;
using Serilog;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Checks and renews the identity provider session behind an SSO login, using the provider tokens kept in the
/// server-side cookie ticket of that session.
/// </summary>
internal sealed class SsoIdpTokenHelper(IOpenIdConnectRequestsFactory requestsFactory, ISidAwareCacheTicketStore ticketStore) : ISsoIdpTokenHelper
{
    public async Task<string?> TryRefreshIdpTokens(SingleSignOnProvider ssoProvider, string? accessToken, string refreshToken, string ssoSessionId, CancellationToken cancellationToken)
    {
        var request = await requestsFactory.CreateRefreshAccessTokenRequest(ssoProvider, cancellationToken);
        // A null access token is passed on as an empty string.
        var response = await request.Execute(accessToken ?? string.Empty, refreshToken, cancellationToken);
        // If the call fails or returns a blank access token, the result is null and the stored
        // ticket is left untouched.
        if (response.Result != Response.ResultType.Success || string.IsNullOrWhiteSpace(response.AccessToken))
            return null;

        var key = await ticketStore.GetMapper().GetTicketKeyAsync(ssoSessionId);
        if (key is not null && await ticketStore.RetrieveAsync(key) is { } ticket)
        {
            ticket.Properties.UpdateTokenValue("access_token", response.AccessToken);
            // When the provider returns no new refresh token, the old one stays in the ticket, so
            // a later refresh can still use it.
            if (!string.IsNullOrWhiteSpace(response.RefreshToken))
                ticket.Properties.UpdateTokenValue("refresh_token", response.RefreshToken);
            await ticketStore.RenewAsync(key, ticket);
        }

        // The new access token is returned even when no ticket was found to store it in.
        return response.AccessToken;
    }

    public async Task<bool> HasValidSsoSession(SingleSignOnType ssoType, SingleSignOnProvider ssoProvider, string ssoSessionId, CancellationToken cancellationToken)
    {
        // Only OpenID Connect sessions are checked; every other SSO type counts as valid.
        if (ssoType != SingleSignOnType.OpenIdConnect)
            return true;

        var key = await ticketStore.GetMapper().GetTicketKeyAsync(ssoSessionId);
        var ticket = key is null ? null : await ticketStore.RetrieveAsync(key);
        var accessToken = ticket?.Properties.GetTokenValue("access_token");
        var refreshToken = ticket?.Properties.GetTokenValue("refresh_token");
        // No ticket, or a ticket without an access token, means there is no session to check.
        if (string.IsNullOrWhiteSpace(accessToken))
            return false;

        var userInfo = await (await requestsFactory.CreateUserInfoRequest(ssoProvider, cancellationToken)).Execute(accessToken, cancellationToken);
        if (userInfo.Result == Response.ResultType.Success)
            return true;

        Log.Debug("UserInfo refused the access token of SSO session {SsoSessionId}; refreshing it", ssoSessionId);
        // A refused token still counts as valid only if there is a stored refresh token and it
        // yields a new access token, which TryRefreshIdpTokens also saves to the ticket.
        return !string.IsNullOrWhiteSpace(refreshToken)
               && await TryRefreshIdpTokens(ssoProvider, accessToken, refreshToken, ssoSessionId, cancellationToken) is not null;
    }
}
