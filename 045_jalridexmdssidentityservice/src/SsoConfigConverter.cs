/*
 * Copies every SsoConfig setting one to one into an SsoConfigDto, including the client secret and
 * the certificate. A setting added to SsoConfig reaches the DTO only if it is also copied here.
 */
namespace jalridex.mdss.identity.service;

internal static class SsoConfigConverter
{
    public static SsoConfigDto ConvertToDto(this SsoConfig ssoConfig) => new()
    {
        IsEnabled = ssoConfig.IsEnabled,
        SsoProvider = ssoConfig.SsoProvider,
        SsoType = ssoConfig.SsoType,
        BaseUrl = ssoConfig.BaseUrl,
        ClientId = ssoConfig.ClientId,
        ClientSecret = ssoConfig.ClientSecret,
        Authority = ssoConfig.Authority,
        IdentityProviderCertificate = ssoConfig.IdentityProviderCertificate,
        IdentityProviderIssuer = ssoConfig.IdentityProviderIssuer,
        LoginUrl = ssoConfig.LoginUrl,
        LogoutUrl = ssoConfig.LogoutUrl,
        AdministratorRoleName = ssoConfig.AdministratorRoleName,
        ReadonlyRoleName = ssoConfig.ReadonlyRoleName,
    };
}
