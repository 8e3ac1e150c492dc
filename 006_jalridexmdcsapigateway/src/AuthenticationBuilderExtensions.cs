/*
 * Registers ApiKeyAuthenticationHandler under the "API Key" scheme name, with a caller-supplied
 * delegate that configures its options.
 */
using Microsoft.AspNetCore.Authentication;

namespace jalridex.mdcs.api.gateway;

internal static class AuthenticationBuilderExtensions
{
    public static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder,
        Action<ApiKeyAuthenticationOptions> options)
    {
        return authenticationBuilder.AddScheme<ApiKeyAuthenticationOptions, ApiKeyAuthenticationHandler>(
            ApiKeyAuthenticationOptions.Scheme, options);
    }
}
