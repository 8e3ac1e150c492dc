/*
 * Replaces the stored SSO configuration with an imported one. It needs an existing row and answers
 * NotFound when there is none. It builds a new SsoConfig that keeps the stored Id and TenantId,
 * encrypts the client secret and the identity provider certificate with an AES instance from the
 * factory, and updates the row. It then publishes SsoConfigChangedNotification. The request type
 * is marked IBlockDuringReEncryption.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.optel;

namespace jalridex.mdss.identity.service;

public class ImportSsoConfigCommandHandler : IRequestHandler<ImportSsoConfigCommandRequest, ImportSsoConfigCommandResponse>
{
    private ISsoConfigRepository _ssoConfigRepository;

    /// <summary>
    /// Supplies the AES instance used to encrypt secret fields before they are stored.
    /// </summary>
    private IManagedAesFactory _managedAesFactory;

    private IMediator _mediator;

    public ImportSsoConfigCommandHandler(ISsoConfigRepository ssoConfigRepository, IManagedAesFactory managedAesFactory, IMediator mediator)
    {
        _ssoConfigRepository = ssoConfigRepository;
        _managedAesFactory = managedAesFactory;
        _mediator = mediator;
    }

    /// <summary>
    /// Request handler
    /// </summary>
    public async Task<ImportSsoConfigCommandResponse> Handle(ImportSsoConfigCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked here once. The repository call later also receives the token.
        cancellationToken.ThrowIfCancellationRequested();

        // Only the first stored configuration is read. An import only updates it and never adds a
        // new row.
        SsoConfig? ssoConfigInDb = await _ssoConfigRepository.GetFirst(cancellationToken);
        if (ssoConfigInDb == null)
        {
            Serilog.Log.Error("SSO configuration could not be found");
            return new ImportSsoConfigCommandResponse
            {
                SsoConfigResult = ImportSsoConfigCommandResponse.ImportSsoConfigResult.NotFound,
                ResponseKey = "REST_API_MSG_GET_SSO_CONFIG_FAILED_NOT_FOUND",
                ResponseMessage = "Unable to retrieve the SSO configuration. It cannot be found."
            };
        }

        // One AES instance encrypts both secret fields. A blank or whitespace ClientSecret is
        // stored as given, including null. A blank certificate is stored as given, but null
        // becomes an empty string.
        var managedAes = _managedAesFactory.CreateManagedAes();
        // The stored Id and TenantId are kept so the update replaces the existing row. Fields not
        // assigned here take their defaults.
        var ssoConfig = new SsoConfig
        {
            Id = ssoConfigInDb.Id,
            TenantId = ssoConfigInDb.TenantId,
            IsEnabled = request.SsoConfig.IsEnabled,
            SsoType = request.SsoConfig.SsoType,
            SsoProvider = request.SsoConfig.SsoProvider,
            BaseUrl = request.SsoConfig.BaseUrl,
            ClientId = request.SsoConfig.ClientId,
            ClientSecret = !string.IsNullOrWhiteSpace(request.SsoConfig.ClientSecret) ? managedAes.EncryptUtf8ToBase64(request.SsoConfig.ClientSecret) : request.SsoConfig.ClientSecret,
            Authority = request.SsoConfig.Authority,
            IdentityProviderCertificate = !string.IsNullOrWhiteSpace(request.SsoConfig.IdentityProviderCertificate) ? managedAes.EncryptUtf8ToBase64(request.SsoConfig.IdentityProviderCertificate) : request.SsoConfig.IdentityProviderCertificate ?? string.Empty,
            IdentityProviderIssuer = request.SsoConfig.IdentityProviderIssuer,
            LoginUrl = request.SsoConfig.LoginUrl,
            LogoutUrl = request.SsoConfig.LogoutUrl,
            AdministratorRoleName = request.SsoConfig.AdministratorRoleName,
            ReadonlyRoleName = request.SsoConfig.ReadonlyRoleName,
            
        };

        // The row is updated before the notification is published, so handlers of the notification
        // can read the new values.
        await _ssoConfigRepository.Update(ssoConfig, cancellationToken);
        
        // The tenant id comes from the stored row, because the request's own Id and TenantId are
        // ignored.
        await _mediator.Publish(new SsoConfigChangedNotification(ssoConfig.TenantId, ssoConfig.SsoProvider));
        
        return new ImportSsoConfigCommandResponse
        {
            SsoConfigResult = ImportSsoConfigCommandResponse.ImportSsoConfigResult.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}


#region ImportSsoConfigCommand
/// <summary>
/// The whole imported SsoConfig is required. Only its settings fields are copied, not its Id or
/// TenantId.
/// </summary>
public sealed class ImportSsoConfigCommandRequest : IRequest<ImportSsoConfigCommandResponse>, IBlockDuringReEncryption
{
    public required SsoConfig SsoConfig { get; init; }
}
#endregion
