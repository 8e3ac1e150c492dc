namespace jalridex.mdss.identity.service;

/// <summary>The identity provider's signing certificate (PEM text) as sent with an SSO configuration update.</summary>
[Serializable]
public sealed class IdentityProviderCertificate
{
    public string? Content { get; set; }
}
