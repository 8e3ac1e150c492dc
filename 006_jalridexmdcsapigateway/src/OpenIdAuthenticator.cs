/*
 * Builds ASP.NET Core OpenID Connect options from a stored SsoConfig using the authorization code
 * flow, signing in to the cookie scheme and saving tokens. The client secret is decrypted through
 * the supplied AES factory, the userinfo endpoint is skipped for Azure, and scopes fall back to
 * openid, profile and email when none are configured. GetOpenIdConnectOptions wraps Configure for
 * callers that need a fresh options object rather than filling an existing one.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// OpenID Connect options from the stored single sign-on configuration. After sign-in a second identity carries the
/// AuthProvider and the ID token (UserData), which AuthenticateCommandHandler and GetUserIdentifier read.
/// </summary>
internal static class OpenIdAuthenticator
{
    /// <summary>
    /// Creates new options and fills them through Configure, so both entry points produce the same
    /// settings.
    /// </summary>
    internal static OpenIdConnectOptions GetOpenIdConnectOptions(SsoConfig ssoConfig, IManagedAesFactory managedAesFactory)
    {
        var options = new OpenIdConnectOptions();
        Configure(options, ssoConfig, managedAesFactory);
        return options;
    }

    /// <summary>
    /// Overwrites authority, client, scopes and events on the passed options; anything else already
    /// set is kept.
    /// </summary>
    internal static void Configure(OpenIdConnectOptions options, SsoConfig ssoConfig, IManagedAesFactory managedAesFactory)
    {
        options.Authority = ssoConfig.Authority;
        options.ClientId = ssoConfig.ClientId;
        // Stored encrypted (Base64).
        options.ClientSecret = string.IsNullOrEmpty(ssoConfig.ClientSecret)
            ? ssoConfig.ClientSecret
            : managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(ssoConfig.ClientSecret);
        // Code response type means tokens come from the token endpoint, which the ID token lookup
        // below tries first.
        options.ResponseType = OpenIdConnectResponseType.Code;
        options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
        options.SaveTokens = true;
        // Only the Azure provider skips the userinfo call; every other provider fetches claims
        // from it.
        options.GetClaimsFromUserInfoEndpoint = ssoConfig.SsoProvider != SingleSignOnProvider.Azure;
        // Clearing first drops the library's default scopes so only the configured or fallback
        // list is requested.
        options.Scope.Clear();
        // A null or empty Scopes list falls back to openid, profile and email.
        foreach (var scope in ssoConfig.Scopes is { Count: > 0 } scopes ? scopes : ["openid", "profile", "email"])
            options.Scope.Add(scope);

        options.Events = new OpenIdConnectEvents
        {
            OnTokenValidated = context =>
            {
                // If Principal is null, no extra identity is added and the handler still
                // completes.
                context.Principal?.AddIdentity(new ClaimsIdentity(
                [
                    new Claim("AuthProvider", ssoConfig.SsoProvider.ToString()),
                    new Claim(ClaimTypes.UserData, context.TokenEndpointResponse?.IdToken ?? context.ProtocolMessage?.IdToken ?? string.Empty)
                ]));
                return Task.CompletedTask;
            }
        };
    }
}
