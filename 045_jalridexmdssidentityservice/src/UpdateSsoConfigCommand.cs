/*
 * Saves SSO settings from a request. The validator runs first and produces the response. Only when
 * that response is Success does the handler build an SsoConfig, encrypt the client secret and
 * certificate, and add the row if none exists or update the existing one. It then converts the
 * saved object to a DTO, publishes SsoConfigChangedNotification and returns the DTO. A failed
 * validation is returned unchanged.
 */
using Microsoft.Extensions.Options;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.optel;
using jalridex.mdss.singlesignon;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

public class UpdateSsoConfigCommandHandler : IRequestHandler<UpdateSsoConfigCommandRequest, UpdateSsoConfigCommandResponse>
{
    private ISsoConfigRepository _ssoConfigRepository;

    private ISsoConfigValidator _ssoConfigValidator;

    private IMediator _mediator;
    /// <summary>
    /// Only this dependency is readonly and null-checked, so a missing AES factory fails at
    /// construction.
    /// </summary>
    private readonly IManagedAesFactory _managedAesFactory;

    public UpdateSsoConfigCommandHandler(ISsoConfigRepository ssoConfigRepository, IManagedAesFactory managedAesFactory,
        ISsoConfigValidator ssoConfigValidator, IMediator mediator)
    {
       _ssoConfigRepository = ssoConfigRepository;
        _ssoConfigValidator = ssoConfigValidator;
        _mediator = mediator;
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    /// <summary>
    /// Request handler
    /// </summary>
    public async Task<UpdateSsoConfigCommandResponse> Handle(UpdateSsoConfigCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

       // The validator's response acts both as the gate and as the reply sent back on failure.
       UpdateSsoConfigCommandResponse response = await _ssoConfigValidator.Validate(request, cancellationToken);

        // The check uses the base Response.ResultType, not a handler-specific enum.
        if (response.Result == Response.ResultType.Success)
        {
            var managedAes = _managedAesFactory.CreateManagedAes();
            // When no row exists, the new config gets a fresh version 7 Guid string as Id and a
            // null TenantId.
            var existingSsoConfig = await _ssoConfigRepository.GetFirst(cancellationToken);
            // SsoType and SsoProvider are cast by numeric value from the request's enums, so both
            // enum pairs must share values. IdentityProviderCertificate itself is dereferenced and
            // must not be null. Blank secrets are kept as given, and a null certificate becomes
            // empty.
            var ssoConfig = new SsoConfig
            {
                Id = existingSsoConfig?.Id ?? Guid.CreateVersion7().ToString(),
                TenantId = existingSsoConfig?.TenantId,
                IsEnabled = request.IsEnabled,
                SsoType = (jalridex.mdss.core.infrastructure.SingleSignOnType)request.SsoType,
                SsoProvider = (jalridex.mdss.core.infrastructure.SingleSignOnProvider)request.SsoProvider,
                BaseUrl = request.BaseUrl,
                ClientId = request.ClientId,
                ClientSecret = !string.IsNullOrWhiteSpace(request.ClientSecret) ? managedAes.EncryptUtf8ToBase64(request.ClientSecret) : request.ClientSecret,
                Authority = request.Authority,
                IdentityProviderCertificate = !string.IsNullOrWhiteSpace(request.IdentityProviderCertificate.Content) ? managedAes.EncryptUtf8ToBase64(request.IdentityProviderCertificate.Content) : request.IdentityProviderCertificate.Content ?? string.Empty,
                IdentityProviderIssuer = request.IdentityProviderIssuer,
                LoginUrl = request.IdentityProviderLoginUrl,
                LogoutUrl = request.IdentityProviderLogoutUrl,
                AdministratorRoleName = request.AdministratorRoleName,
                ReadonlyRoleName = request.ReadonlyRoleName,
            };

            // The first configuration is added; later ones replace it.
            await (existingSsoConfig == null
                ? _ssoConfigRepository.Add(ssoConfig, cancellationToken)
                : _ssoConfigRepository.Update(ssoConfig, cancellationToken));
            // The DTO comes from the object just saved, not from the request.
            var ssoConfigDto = SsoConfigConverter.ConvertToDto(ssoConfig);

            // For a first add, TenantId here is null. The provider matches the value just saved.
            await _mediator.Publish(new SsoConfigChangedNotification(ssoConfig.TenantId, (jalridex.mdss.core.infrastructure.SingleSignOnProvider)request.SsoProvider));
            
            return new UpdateSsoConfigCommandResponse
            {
                Result = Response.ResultType.Success,
                SsoConfig = ssoConfigDto,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
            };
        }
        

        // The validator's non-success response is returned unchanged, with nothing stored or
        // published.
        return response;
    }
}


#region UpdateSsoConfigCommand
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class UpdateSsoConfigCommandResponse: Response
{
    /// <summary>
    /// Set only on success. It is null in responses from failed validation.
    /// </summary>
    public SsoConfigDto? SsoConfig { get; set; }
}
#endregion
