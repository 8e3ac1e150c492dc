/*
 * Holds the API key name, whose value is "ApiKey", and the "scope" claim type.
 */
namespace jalridex.mdcs.api.gateway
{
    internal static class AuthenticationConstants
    {
        public const string ApiKey = nameof(ApiKey);

        public const string ClaimApiKeyScope = "scope";
    }
}
