/*
 * Holds the scheme name constants for API key authentication; DefaultScheme and Scheme resolve to
 * the same "API Key" string.
 */
using Microsoft.AspNetCore.Authentication;

namespace jalridex.mdcs.api.gateway;

public sealed class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
{
    internal const string DefaultScheme = ApiKeyAuthenticationOptions.Scheme;
    internal const string Scheme = "API Key";
    internal const string AuthenticationType = "API Key";
}
