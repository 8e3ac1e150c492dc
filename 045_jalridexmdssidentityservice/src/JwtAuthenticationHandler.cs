using System.Security.Claims;
using System.Text.Encodings.Web;

using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

using Serilog;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles JWT-based authentication for requests, validating tokens and constructing authentication results.
/// </summary>
internal sealed class JwtAuthenticationHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory loggerFactory,
    UrlEncoder encoder,
    MediatR.IMediator mediator,
    IAuthTokenHelper authTokenHelper,
    jalridex.mdcs.common.ITenantProvider tenantProvider) : AuthenticationHandler<AuthenticationSchemeOptions>(options, loggerFactory, encoder)
{
    /// <summary>
    /// Handles JWT authentication by validating the access token and extracting user information.
    /// </summary>
    /// <returns>An AuthenticateResult containing the authentication outcome.</returns>
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // A request with no token is left to other schemes rather than failing.
        var accessToken = GetAccessTokenFromContext();
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            return AuthenticateResult.NoResult();
        }

        try
        {
            // 1) Fast JWT signature/claims validation
            var principal = authTokenHelper.ValidateToken(accessToken);

            // 2) Set ITenantProvider for the Authorize attribute
            var tenantId = principal.FindFirstValue("TenantId");
            // The tenant must be set before the mediator call so tenant-scoped handlers see it; a
            // token without the claim sets an empty tenant.
            tenantProvider.SetTenantId(tenantId ?? string.Empty);

            // 3) Cheap revocation+user existence check + fetch claims via query
            var resp = await mediator.Send(
                new AuthenticateJwtCommandRequest { JwtToken = accessToken },
                Context.RequestAborted
            ).ConfigureAwait(false);

            // A token with a valid signature is still refused when it is revoked or its user no
            // longer exists.
            if (resp.Result != HandlerResponse.ResultType.Ok || resp.User is null)
            {
                return AuthenticateResult.Fail("Invalid token or user not found");
            }

            // The identity is built from the claims the command returns, not from the token's own
            // claims.
            var claims = resp.Claims.ToList();

            var identity = new ClaimsIdentity(claims, Scheme.Name);
            var authPrincipal = new ClaimsPrincipal(identity);

            var ticket = new AuthenticationTicket(authPrincipal, Scheme.Name);
            return AuthenticateResult.Success(ticket);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Error authenticating JWT token");
            return AuthenticateResult.Fail(ex);
        }
    }

    private string? GetAccessTokenFromContext()
    {
        string? accessToken = string.Empty;
        var requestHeaderAuthorization = Request.Headers.Authorization;

        // Check if Authorization Header present in request (API Call)
        if (requestHeaderAuthorization.Count > 0 ||
            Request.Cookies.TryGetValue("accessToken", out accessToken))
        {
            // Get header in format "Bearer {Token}" and extract just token
            if (requestHeaderAuthorization.FirstOrDefault() is { } token && token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                accessToken = token["Bearer ".Length..].Trim();
            }
        }

        return !string.IsNullOrWhiteSpace(accessToken) ? accessToken : null;
    }
}
