using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Service that retrieves SSO configuration from the IDENTITY tenant.
/// </summary>
internal interface ITenantSsoConfigStore
{
    /// <summary>
    /// Retrieves SSO configuration from the IDENTITY tenant.
    /// </summary>
    /// <param name="ssoType">The single sign-on type</param>
    /// <param name="provider">The single sign-on provider</param>
    /// <param name="cancellationToken">Cancellation token for async operation</param>
    /// <returns>The SSO configuration from the target tenant, or null if not found</returns>
    Task<SsoConfigDto?> GetSsoConfig(SingleSignOnType ssoType, SingleSignOnProvider? provider, CancellationToken cancellationToken = default);
}
