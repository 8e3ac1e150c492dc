using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Provides methods to retrieve SSO configuration settings for identity providers.
/// </summary>
/// <remarks>TenantSsoConfigStore acts as a data access layer for SSO configuration, abstracting the retrieval of
/// SSO settings from underlying storage. It supports different SSO protocols, such as SAML and OpenID Connect, and
/// allows filtering by provider and protocol type. This class is typically used by authentication components to obtain
/// the necessary configuration for initiating or validating SSO sessions.</remarks>
internal sealed class TenantSsoConfigStore : ITenantSsoConfigStore
{
    /// <summary>
    /// Reads stored SSO rows through the repository and decrypts the client secret before handing
    /// back a DTO.
    /// </summary>
    private readonly jalridex.mdss.database.common.ISsoConfigRepository _ssoConfigRepository;
    private readonly IManagedAesFactory _managedAesFactory;

    public TenantSsoConfigStore(jalridex.mdss.database.common.ISsoConfigRepository ssoConfigRepository, IManagedAesFactory managedAesFactory)
    {
        _ssoConfigRepository = ssoConfigRepository ?? throw new ArgumentNullException(nameof(ssoConfigRepository));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    /// <inheritdoc/>
    public async Task<SsoConfigDto?> GetSsoConfig(SingleSignOnType ssoType, SingleSignOnProvider? provider,
        CancellationToken cancellationToken = default)
    {
        var ssoConfig = await _ssoConfigRepository.GetByFilter(provider is { } p
            ? (jalridex.mdss.core.infrastructure.SingleSignOnProvider?)p
            : null, (jalridex.mdss.core.infrastructure.SingleSignOnType?)ssoType, cancellationToken);
        // Disabled configurations are treated the same as missing ones, so callers only ever see
        // enabled settings.
        if (ssoConfig is null || !ssoConfig.IsEnabled)
        {
            return null;
        }
        var ssoConfigDto = ssoConfig.ConvertToDto();
        try
        {
            // The secret is stored AES-encrypted as Base64. If decryption fails, an empty secret
            // is returned rather than an error, so the IdP rejects the client later instead.
            ssoConfigDto.ClientSecret = _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(ssoConfigDto.ClientSecret);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            ssoConfigDto.ClientSecret = string.Empty;
        }

        return ssoConfigDto;
    }
}
