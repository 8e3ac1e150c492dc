/*
 * Maps the DTO returned by a single sign-on configuration update onto the logging library's own
 * SsoConfigDto and result enum. It sends that with the current user taken from AuditorBase.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using Infra = jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Logs a single sign-on configuration update; the client secret is not passed on.
/// </summary>
internal sealed class SsoConfigurationAuditor : AuditorBase, ISsoConfigurationAuditor
{
    private readonly ISsoConfigurationLogService _ssoConfigurationLogService;

    internal SsoConfigurationAuditor(ISsoConfigurationLogService ssoConfigurationLogService, User currentUser)
        : base(currentUser)
    {
        _ssoConfigurationLogService = ssoConfigurationLogService ?? throw new ArgumentNullException(nameof(ssoConfigurationLogService));
    }

    public async Task LogSsoConfiguration(SsoConfigDto ssoConfigDto, CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws here, before anything is mapped or logged.
        cancellationToken.ThrowIfCancellationRequested();

        // SsoConfig is read without a null check, so the DTO must carry one.
        var config = ssoConfigDto.SsoConfig;
        // Any result other than Success is logged as Error.
        var result = ssoConfigDto.Result == RestResponse.ResultType.Success
            ? Infra.SsoConfigurationLog.SsoConfigurationLogResult.Success
            : Infra.SsoConfigurationLog.SsoConfigurationLogResult.Error;

        // Only the enabled state, provider, type, base URL, client id and authority are copied.
        // Every other field, including the certificate and the role names, is sent as null.
        await _ssoConfigurationLogService.LogSsoConfiguration(new Infra.SsoConfigDto
        {
            IsEnabled = config.IsEnabled,
            SsoProvider = config.SsoProvider.ToLogEnum<Infra.SingleSignOnProvider>(),
            SsoType = config.SsoType.ToLogEnum<Infra.SingleSignOnType>(),
            BaseUrl = config.BaseUrl,
            ClientId = config.ClientId,
            ClientSecret = null,
            Authority = config.Authority,
            IdentityProviderCertificate = null,
            IdentityProviderIssuer = null,
            LoginUrl = null,
            LogoutUrl = null,
            AdministratorRoleName = null,
            ReadonlyRoleName = null
        }, result, CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);
    }
}
