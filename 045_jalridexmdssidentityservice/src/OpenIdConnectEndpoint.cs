namespace jalridex.mdss.identity.service;

/// <summary>
/// Endpoints exposed by an OpenID Connect IdP.
/// </summary>
public enum OpenIdConnectEndpoint
{
    /// <summary>
    /// The OpenID Connect IdP endpoints, used to pick which URL to configure or call.
    /// </summary>
    AuthorizationEndpoint,
    TokenEndpoint,
    UserInfoEndpoint,
}
