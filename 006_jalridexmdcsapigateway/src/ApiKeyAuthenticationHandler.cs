/*
 * Authenticates requests that carry an "ApiKey" header. The header value is encrypted and used to
 * look up a stored key, and a service-type key becomes a claims principal. A missing or blank
 * header, an unknown key or a non-service key yields NoResult rather than Fail, so the request is
 * treated as unauthenticated by this scheme instead of rejected. Both dependencies are checked for
 * null in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using AuthenticationResult = Microsoft.AspNetCore.Authentication.AuthenticateResult;

namespace jalridex.mdcs.api.gateway;

internal sealed class ApiKeyAuthenticationHandler : AuthenticationHandler<ApiKeyAuthenticationOptions>
{
    private readonly IApiKeyProvider _apiKeyProvider;
    private readonly IManagedAesFactory _managedAesFactory;

    public ApiKeyAuthenticationHandler(IOptionsMonitor<ApiKeyAuthenticationOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        ISystemClock clock,
        IApiKeyProvider apiKeyProvider,
        IManagedAesFactory managedAesFactory) : base(options, logger, encoder, clock)
    {
        _apiKeyProvider = apiKeyProvider ?? throw new ArgumentNullException(nameof(apiKeyProvider));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    protected override async Task<AuthenticationResult> HandleAuthenticateAsync()
    {
        if (!Request.Headers.TryGetValue("ApiKey", out var providedKey))
        {
            return AuthenticationResult.NoResult();
        }

        // Only the first value of a repeated header is used; any others are ignored.
        var key = providedKey.FirstOrDefault();
        if (providedKey.Count == 0 || string.IsNullOrWhiteSpace(key))
        {
            return AuthenticationResult.NoResult();
        }

        // The lookup uses the encrypted Base64 form of the key, so stored keys match only if they
        // were encrypted with the same AES setup.
        var managedAes = _managedAesFactory.CreateManagedAes();

        var apiKey =
            await _apiKeyProvider.GetByValue(managedAes.EncryptUtf8ToBase64(key))
                .ConfigureAwait(false);
        // A null result or any key type other than Service ends here with NoResult.
        if (apiKey is not { Type: models.ApiKeyType.Service })
        {
            return AuthenticationResult.NoResult();
        }

        // The key's Details must be an ApiKeyUserDetails, otherwise the cast throws
        // InvalidCastException; its UserId becomes the name identifier, and the scope is written
        // as its ToString text.
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, ((models.ApiKeyUserDetails)apiKey.Details).UserId),
            new(ClaimTypes.Role, "ServiceRole"),
            new("scope", apiKey.Scope.ToString())
        };

        var claimsIdentity = new ClaimsIdentity(claims, ApiKeyAuthenticationOptions.Scheme);
        var claimsIdentities = new List<ClaimsIdentity> { claimsIdentity };
        var claimsPrincipal = new ClaimsPrincipal(claimsIdentities);
        var authenticationTicket = new AuthenticationTicket(claimsPrincipal, ApiKeyAuthenticationOptions.Scheme);
        return AuthenticationResult.Success(authenticationTicket);

    }
}
