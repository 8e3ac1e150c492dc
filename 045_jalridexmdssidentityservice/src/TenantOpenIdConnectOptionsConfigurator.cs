/*
 * Configures each named OpenID Connect authentication scheme from a tenant's stored SSO settings.
 * A scheme name of the form "oidc:<tenant>:<provider>" is parsed. The tenant is set on a fresh
 * service scope, and that provider's OpenID Connect config is loaded from the store. Any other
 * name, or a config that cannot be applied, gets a disabled placeholder config with its own
 * callback path. The configured events run the sign-in: they tag the validated token with session
 * claims, map the provider's roles, and exchange the SSO identity for the application's own JWT,
 * which is written to response cookies.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class TenantOpenIdConnectOptionsConfigurator : IConfigureNamedOptions<OpenIdConnectOptions>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public TenantOpenIdConnectOptionsConfigurator(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    }
    public void Configure(string? name, OpenIdConnectOptions options)
    {
        // Names outside the "oidc:" pattern, including the empty default name, still get complete
        // options. They receive a distinct placeholder callback, so they never claim a tenant's
        // path.
        if (string.IsNullOrWhiteSpace(name) || !name.StartsWith("oidc:", StringComparison.OrdinalIgnoreCase))
        {
            var dummySsoConfig = GetDummySsoConfig();
            CreateOpenIdConnectOptions(options, dummySsoConfig);
            options.CallbackPath = new PathString("/callback/oidc-placeholder");
            return;
        }

        // Parse the scheme name to extract tenant ID and SSO provider.
        if (!TryParseAuthenticationSchemeName(name, out var tenantId, out var providerName)
            || !Enum.TryParse<SingleSignOnProvider>(providerName, true, out var provider))
        {
            // On a bad name or an unknown provider, the options are left exactly as given.
            Log.Error("Failed to configure SSO OpenId configuration for {Scheme}.", name);
            return;
        }

        using var scope = _serviceScopeFactory.CreateScope();

        // The tenant is set before the config store is resolved from the same scope. A blank
        // tenant leaves the scope's tenant unset.
        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().SetTenantId(tenantId);
        }

        var ssoConfigStore = scope.ServiceProvider.GetRequiredService<ITenantSsoConfigStore>();
        // The async lookup is awaited synchronously because the options interface is synchronous.
        // When no enabled config is found, the options stay unchanged.
        var ssoConfig = ssoConfigStore.GetSsoConfig(SingleSignOnType.OpenIdConnect, provider).GetAwaiter().GetResult();
        if (ssoConfig == null)
        {
            Log.Error("Failed to configure SSO OpenId configuration for {Scheme}. SSO Configuration was not found.", name);
            return;
        }
        try
        {
            CreateOpenIdConnectOptions(options, ssoConfig, tenantId);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Warning(e, "Failed to configure SSO OpenId configuration for {TenantId}. Using dummy configuration.", tenantId);
            var dummySsoConfig = GetDummySsoConfig();
            // Passing an empty tenant gives the "/callback" path at first. The next line then
            // replaces it with the placeholder path.
            CreateOpenIdConnectOptions(options, dummySsoConfig, "");
            options.CallbackPath = new PathString("/callback/oidc-placeholder");
        }
    }

    public void Configure(OpenIdConnectOptions options)
    {
        // Options.DefaultName is empty, so this always takes the placeholder branch.
        Configure(Options.DefaultName, options);
    }

    private static void CreateOpenIdConnectOptions(OpenIdConnectOptions options, SsoConfigDto ssoConfig, string? tenantId = null)
    {
        options.ClientSecret = ssoConfig.ClientSecret;
        options.Authority = ssoConfig.Authority;
        options.ClientId = ssoConfig.ClientId;
        options.RequireHttpsMetadata = true;
        // The "code id_token" hybrid flow with form_post and PKCE means the identity provider
        // posts the code and ID token back to the callback.
        options.ResponseType = "code id_token";
        options.GetClaimsFromUserInfoEndpoint = ssoConfig.SsoProvider.ShouldGetClaimsFromUserInfo();
        options.ResponseMode = "form_post";
        options.ClaimsIssuer = "OpenIdConnect";
        options.SignInScheme = "Cookies";
        options.SaveTokens = true;
        options.UsePkce = true;
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            NameClaimType = ssoConfig.SsoProvider.GetNameClaimType()
        };

        // Scopes are rebuilt from scratch so repeated configuration does not pile up entries.
        ComposeScopes(options, ssoConfig);

        // With tenant "t1" and provider Azure, the handler listens on "/callback/t1/Azure".
        options.CallbackPath = !string.IsNullOrWhiteSpace(tenantId) ? new PathString($"/callback/{tenantId}/{ssoConfig.SsoProvider}") : new PathString("/callback");


        options.Events = new OpenIdConnectEvents
        {
            OnRedirectToIdentityProvider = context =>
            {
                // The redirect URI sent to the identity provider is BaseUrl plus the same path
                // chosen for CallbackPath. This lets the response land on the handler that started
                // the flow; the two must stay in step.
                context.ProtocolMessage.RedirectUri = !string.IsNullOrWhiteSpace(tenantId) ? ssoConfig.BaseUrl + new PathString($"/callback/{tenantId}/{ssoConfig.SsoProvider}") : ssoConfig.BaseUrl + new PathString("/callback");
                return Task.CompletedTask;
            },
            OnTokenValidated = context => TokenValidatedCallback(context, ssoConfig),
            OnTicketReceived = async context =>
            {
                // A missing principal or identity is only logged. The event returns without
                // calling Fail.
                if (context.Principal == null)
                {
                    Log.Error("Sso OpenId authentication failed. Missing principal in context.");
                    return;
                }

                var identity = context.Principal.Identities.FirstOrDefault();
                if (identity == null)
                {
                    Log.Error("Sso OpenId authentication failed. Missing identity in principal.");
                    return;
                }

                var claimMapper = context.HttpContext.RequestServices.GetRequiredService<IRoleClaimMapper>();
                var transformedClaims = claimMapper.MapRoleClaims(originalClaims: [.. identity.Claims], ssoConfig.SsoProvider, ssoConfig.AdministratorRoleName, ssoConfig.ReadonlyRoleName, tenantId);
                var existingClaims = identity.Claims.ToList();
                // Every existing claim is removed and the mapped list added back, so the identity
                // ends up holding exactly the mapper's output.
                existingClaims.ForEach(cl => identity.RemoveClaim(cl));
                transformedClaims.ForEach(cl => identity.AddClaim(cl));

                try
                {
                    if (!string.IsNullOrWhiteSpace(tenantId))
                    {
                        // This sets the tenant on the request's services, since the scope used
                        // during configuration has already been disposed.
                        context.HttpContext.RequestServices.GetRequiredService<ITenantProvider>().SetTenantId(tenantId);
                    }
                    await AuthenticateOpenIdSsoUser(context);

                    if (context.Properties != null)
                    {
                        // Cookie ticket lifetime is TokenExpiryHours from now. This applies only
                        // after the user has been authenticated successfully.
                        context.Properties.ExpiresUtc = DateTimeOffset.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours);
                    }
                }
                catch (SsoException e)
                {
                    Log.Error(e, "Sso OpenId authentication failed.");
                    // Only SsoException turns into a failed remote authentication. Other
                    // exceptions thrown here are not caught.
                    context.Fail(e);
                }
            },
            OnSignedOutCallbackRedirect = async context =>
            {
                // Signing out of the cookie scheme and clearing the session ends the local login
                // once the provider redirects back after sign-out.
                await context.HttpContext.SignOutAsync("Cookies");
                context.HttpContext.Session.Clear();
            }
        };
    }

    private static Task TokenValidatedCallback(TokenValidatedContext context, SsoConfigDto ssoConfig)
    {
        // A version 7 GUID is time-ordered, so session ids sort roughly by creation time.
        var sessionId = Guid.CreateVersion7().ToString();
        var newClaims = new List<Claim>()
        {
            new("SsoSessionId", sessionId),
            new("AuthProvider", ssoConfig.SsoProvider.ToString()),
            new("AuthType", ssoConfig.SsoType.ToString())
        };

        var identity = context.Principal?.Identities.FirstOrDefault();
        // When the principal has no identity, the claims go into a new identity. If the principal
        // itself is null, nothing is added.
        if (identity == null)
        {
            var claimsIdentity = new ClaimsIdentity(newClaims);
            context.Principal?.AddIdentity(claimsIdentity);
        }
        else
        {
            identity.AddClaims(newClaims);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Trades the SSO identity for the application's own tokens. Each missing result throws
    /// SsoException, which the ticket handler reports through context.Fail. Once every check
    /// passes, the principal is replaced and the tokens are written to response cookies.
    /// </summary>
    private static async Task AuthenticateOpenIdSsoUser(RemoteAuthenticationContext<RemoteAuthenticationOptions> context)
    {
        var cancellationToken = context.HttpContext.RequestAborted;
        cancellationToken.ThrowIfCancellationRequested();
        var mediator = context.HttpContext.RequestServices.GetRequiredService<MediatR.IMediator>();
        var authTokenHelper = context.HttpContext.RequestServices.GetRequiredService<IAuthTokenHelper>();
        var auditorFactory = context.HttpContext.RequestServices.GetRequiredService<IAuditorFactory>();
        var authenticationAuditor = auditorFactory.CreateAuthenticationAuditor();

        if (context.Principal?.Identities.FirstOrDefault() is not { } identity)
        {
            throw new SsoException("Sso authentication failed. Missing authenticated identity.");
        }

        var authenticateCommandResponse = await mediator.Send(new AuthenticateSsoCommandRequest()
        {
            LoggedInIdentity = identity
        }, context.HttpContext.RequestAborted);

        // Both a Success result and a user object are required; either alone throws.
        if (authenticateCommandResponse.Result != AuthenticateSsoCommandResponse.ResultType.Success || authenticateCommandResponse.User == null)
        {
            throw new SsoException("Sso authentication failed: " + authenticateCommandResponse.ResponseMessage);
        }

        if (authenticateCommandResponse.SecurityToken is not { } || authenticateCommandResponse.AccessTokenExpiryTime is not { })
        {
            throw new SsoException("Sso authentication failed: Missing security token or access token expiry time.");
        }

        if (authenticateCommandResponse.RefreshToken is not { } || authenticateCommandResponse.RefreshTokenExpiryTime is not { })
        {
            throw new SsoException("Sso authentication failed: Missing refresh token or refresh token expiry time.");
        }

        ClaimsPrincipal tokenValidatedPrincipal;
        try
        {
            // The token just issued is validated again to get its principal. Any failure except
            // cancellation is wrapped so the caller treats it as an SSO failure.
            tokenValidatedPrincipal = authTokenHelper.ValidateToken(authenticateCommandResponse.SecurityToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            throw new SsoException("Error validating JWT token generated for OpenId authentication: " + e.Message);
        }

        // The cookie sign-in that follows this event uses context.Principal. So the session
        // carries the claims from the application's JWT, not the identity provider's claims.
        context.Principal = new ClaimsPrincipal(tokenValidatedPrincipal);

        await authenticationAuditor.LogLoginUser(new AuthenticateSsoUserDto
        {
            // Login Details
            Result = RestResponse.ResultType.Success,
            Email = authenticateCommandResponse.User.Email,
            UserName = authenticateCommandResponse.User.UserName,
            FullName = authenticateCommandResponse.User.FullName,
            Role = authenticateCommandResponse.User.Role,
            UserId = authenticateCommandResponse.User.Id,
            AccessToken = authenticateCommandResponse.SecurityToken,
            User = new UserDto()
            {
                Id = authenticateCommandResponse.User.Id,
                UserName = authenticateCommandResponse.User.UserName,
                FullName = authenticateCommandResponse.User.FullName,
                Email = authenticateCommandResponse.User.Email,
                Role = authenticateCommandResponse.User.Role,
            }
        }, context.HttpContext.RequestAborted);

        // The access and refresh tokens use non-readable cookie options. Each cookie expires with
        // its own token.
        context.HttpContext.Response.Cookies.Append("accessToken", authenticateCommandResponse.SecurityToken,
            CookieHelper.CreateNonReadableCookieOptions(authenticateCommandResponse.AccessTokenExpiryTime.Value));

        context.HttpContext.Response.Cookies.Append("refreshToken", authenticateCommandResponse.RefreshToken,
            CookieHelper.CreateNonReadableCookieOptions(authenticateCommandResponse.RefreshTokenExpiryTime.Value));

        // These companion cookies use readable options and hold the auth type and the expiry
        // times. The times are in round-trip "o" format, for example
        // "2025-01-01T10:00:00.0000000+00:00".
        context.HttpContext.Response.Cookies.Append("authenticationType", "JWT",
            CookieHelper.CreateReadableCookieOptions(authenticateCommandResponse.AccessTokenExpiryTime.Value));

        context.HttpContext.Response.Cookies.Append("accessTokenExpiryTime",
            authenticateCommandResponse.AccessTokenExpiryTime.Value.ToString("o"),
            CookieHelper.CreateReadableCookieOptions(authenticateCommandResponse.AccessTokenExpiryTime.Value));
        context.HttpContext.Response.Cookies.Append("refreshTokenExpiryTime",
            authenticateCommandResponse.RefreshTokenExpiryTime.Value.ToString("o"),
            CookieHelper.CreateReadableCookieOptions(authenticateCommandResponse.RefreshTokenExpiryTime.Value));
    }

    private static SsoConfigDto GetDummySsoConfig()
    {
        // The placeholder is disabled and has empty URLs and role names. It still carries
        // non-empty client id, secret and authority so the handler options stay complete.
        return new SsoConfigDto
        {
            IsEnabled = false,
            SsoProvider = SingleSignOnProvider.Auth0,
            SsoType = SingleSignOnType.OpenIdConnect,
            BaseUrl = string.Empty,
            IdentityProviderCertificate = string.Empty,
            IdentityProviderIssuer = string.Empty,
            LoginUrl = string.Empty,
            LogoutUrl = string.Empty,
            AdministratorRoleName = string.Empty,
            ReadonlyRoleName = string.Empty,
            ClientId = "ClientID",
            ClientSecret = "ClientSecret",
            Authority = "https://identityprovider"
        };
    }

    private static void ComposeScopes(OpenIdConnectOptions options, SsoConfigDto ssoConfig)
    {
        // Clear drops the scopes the options already hold before the standard set is added. Azure
        // additionally asks for "groups" so group claims can be mapped to roles.
        options.Scope.Clear();
        options.Scope.Add("openid");
        options.Scope.Add("profile");
        options.Scope.Add("email");
        options.Scope.Add("offline_access");

        if (ssoConfig.SsoProvider == SingleSignOnProvider.Azure)
        {
            options.Scope.Add("groups");
        }
    }

    private static bool TryParseAuthenticationSchemeName(string name, out string? tenantId, out string provider)
    {
        tenantId = null;
        provider = string.Empty;
        // For "oidc:t1:Azure" the result is tenant "t1" and provider "Azure". "oidc::Azure" gives
        // a null tenant. "oidc:Azure" has two parts and fails.
        var parts = name.Split(':');
        if (parts.Length != 3)
        {
            return false;
        }

        provider = parts[2];
        if (!string.IsNullOrWhiteSpace(parts[1]))
        {
            tenantId = parts[1];
        }
        return true;
    }
}
