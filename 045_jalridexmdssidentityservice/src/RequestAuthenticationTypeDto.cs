namespace jalridex.mdss.identity.service;

/// <summary>
/// Describes the type of authentication used for a request.
/// </summary>
internal enum RequestAuthenticationTypeDto
{
    /// <summary>
    /// Credential kinds a request may carry.
    /// </summary>
    JwtToken,
    ApiKey
}
