/*
 * Returns the SAML 2 settings together with the SSO configuration they came from. The service
 * provider's issuer and its only allowed audience are both the configured BaseUrl. The identity
 * provider's issuer, login and logout destinations and signing certificates come from one of two
 * sources, chosen by whether reading the metadata succeeds.
 */
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;

namespace jalridex.mdss.identity.service;

public sealed class MdssSaml2Configuration
{
    public required Saml2Configuration Saml2Configuration { get; init; }
    public required SsoConfigDto SsoConfig { get; init; }
}

public interface ISaml2SettingsFactory
{
    Task<MdssSaml2Configuration> CreateSaml2Configuration(SsoConfigDto ssoConfig, string? tenantId, CancellationToken cancellationToken);
}

/// <summary>
/// Builds the SAML 2 service-provider settings of an SSO configuration: the identity provider is read from its
/// federation metadata at the Authority when it serves one, else from the configured issuer, login URL and certificate.
/// </summary>
internal sealed class Saml2SettingsFactory(IHttpClientFactory httpClientFactory) : ISaml2SettingsFactory
{
    public async Task<MdssSaml2Configuration> CreateSaml2Configuration(SsoConfigDto ssoConfig, string? tenantId, CancellationToken cancellationToken)
    {
        var configuration = new Saml2Configuration
        {
            Issuer = ssoConfig.BaseUrl,
            CertificateValidationMode = X509CertificateValidationMode.None,
            RevocationMode = X509RevocationMode.NoCheck,
        };
        configuration.AllowedAudienceUris.Add(ssoConfig.BaseUrl);

        var entityDescriptor = new EntityDescriptor();
        try
        {
            // Any failure here, such as an unreachable Authority, unreadable metadata or an
            // Authority that does not form a valid URI, clears the descriptor. The configured
            // values below are then used instead.
            await entityDescriptor.ReadIdPSsoDescriptorFromUrlAsync(httpClientFactory, new Uri(ssoConfig.Authority + "/FederationMetadata/2007-06/FederationMetadata.xml"), cancellationToken);
        }
        catch (Exception)
        {
            entityDescriptor.IdPSsoDescriptor = null;
        }

        if (entityDescriptor.IdPSsoDescriptor is { } idp)
        {
            configuration.AllowedIssuer = entityDescriptor.EntityId;
            // The metadata must list at least one single sign-on service, or First throws. A
            // logout service and signing certificates are optional.
            configuration.SingleSignOnDestination = idp.SingleSignOnServices.First().Location;
            configuration.SingleLogoutDestination = idp.SingleLogoutServices.FirstOrDefault()?.Location;
            foreach (var certificate in idp.SigningCertificates)
                configuration.SignatureValidationCertificates.Add(certificate);
        }
        else
        {
            configuration.AllowedIssuer = ssoConfig.IdentityProviderIssuer;
            // Here LoginUrl must be a valid absolute URI. The logout URL and the certificate are
            // used only when non-blank, and the certificate is loaded from the ASCII bytes of its
            // text.
            configuration.SingleSignOnDestination = new Uri(ssoConfig.LoginUrl);
            if (!string.IsNullOrWhiteSpace(ssoConfig.LogoutUrl))
                configuration.SingleLogoutDestination = new Uri(ssoConfig.LogoutUrl);
            if (!string.IsNullOrWhiteSpace(ssoConfig.IdentityProviderCertificate))
                configuration.SignatureValidationCertificates.Add(X509CertificateLoader.LoadCertificate(System.Text.Encoding.ASCII.GetBytes(ssoConfig.IdentityProviderCertificate)));
        }

        return new MdssSaml2Configuration { Saml2Configuration = configuration, SsoConfig = ssoConfig };
    }
}
