namespace jalridex.mdcs.models;

/// <summary>
/// The single sign-on settings document (collection "ssoconfigs"); only one is kept.
/// ClientSecret is stored encrypted (Base64).
/// </summary>
public sealed class SsoConfig
{
    public string Id { get; set; }
    public bool IsEnabled { get; set; }
    public SingleSignOnType SsoType { get; set; }
    public SingleSignOnProvider SsoProvider { get; set; }
    public string BaseUrl { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string Authority { get; set; }
    public IReadOnlyCollection<string> Scopes { get; set; }
}

public enum SingleSignOnType
{
    OpenIdConnect,
    Saml2,
}

public enum SingleSignOnProvider
{
    Azure,
    Okta,
    Auth0,
    Adfs,
    PingFederate,
    Jalridex,
}
