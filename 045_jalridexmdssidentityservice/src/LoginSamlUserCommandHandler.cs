/*
 * Starts a SAML login. It puts the return URL into the relay state of a redirect binding and gets
 * the tenant's SAML configuration from the factory. It then builds an AuthnRequest that asks for a
 * persistent name id and an exact password-protected-transport context. The request is bound into
 * the redirect binding, which is returned. ConsumeSamlAssertionsCommandHandler later reads the
 * same relay-state key and checks the URL against the base URL.
 */
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

internal class LoginSamlUserCommandHandler : IRequestHandler<LoginSamlUserCommandRequest, LoginSamlUserCommandResponse>
{
    private ISaml2SettingsFactory _saml2SettingsFactory;
    /// <summary>
    /// This key must match the one ConsumeSamlAssertionsCommandHandler reads back from relay state.
    /// </summary>
    private const string ReturnUrlQueryParameter = "ReturnUrl";
    /// <summary>
    /// The persistent NameID format asks the identity provider for an identifier for the user that
    /// stays the same across logins.
    /// </summary>
    private const string SamlNameIdPolicyFormat = "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent";

    public LoginSamlUserCommandHandler(ISaml2SettingsFactory saml2SettingsFactory)
    {
        _saml2SettingsFactory = saml2SettingsFactory;
    }

    /// <summary>
    /// handler for <see cref="LoginSamlUserCommandRequest"/>
    /// </summary>
    public async Task<LoginSamlUserCommandResponse> Handle(LoginSamlUserCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Saml2RedirectBinding binding = new Saml2RedirectBinding();
        // ReturnUrl is appended to BaseUrl without a separator, so it is expected to start with a
        // slash. Example: a base ending in /app with /home gives /app/home, which passes the
        // consumer's base URL check.
        binding.SetRelayStateQuery(new Dictionary<string, string>
        {
            { ReturnUrlQueryParameter, request.SsoConfig.BaseUrl + request.ReturnUrl }
        });

        string? tenantId = request.TenantId;

        // The configuration is created for this tenant, and its Saml2Configuration is passed into
        // the AuthnRequest below.
        MdssSaml2Configuration mdssSaml2Config = await _saml2SettingsFactory.CreateSaml2Configuration(request.SsoConfig, tenantId, cancellationToken);

        // The assertion consumer URL is set only for PingFederate and stays null for every other
        // provider.
        Uri? baseUrl = null;

        if (request.SsoConfig.SsoProvider == SingleSignOnProvider.PingFederate)
        { // genericsaml2
            // In multi-tenant mode the callback path carries the tenant id and the provider name,
            // as in /callback/saml/{tenant}/PingFederate. Otherwise it is plain /callback/saml.
            baseUrl = EnvironmentVariable.MultiTenantEnabled ? new Uri($"{request.SsoConfig.BaseUrl}/callback/saml/{tenantId}/{request.SsoConfig.SsoProvider}") : new Uri(request.SsoConfig.BaseUrl + "/callback/saml");
        }

        return new LoginSamlUserCommandResponse
        {
            Result = LoginSamlUserCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            RedirectBinding = binding.Bind(new Saml2AuthnRequest(mdssSaml2Config.Saml2Configuration)
            {
                Issuer = request.SsoConfig.BaseUrl,
                AssertionConsumerServiceUrl = baseUrl,
                NameIdPolicy = new NameIdPolicy
                {
                    AllowCreate = true,
                    Format = SamlNameIdPolicyFormat
                },
                RequestedAuthnContext = new RequestedAuthnContext
                {
                    Comparison = AuthnContextComparisonTypes.Exact,
                    AuthnContextClassRef = new[] { AuthnContextClassTypes.PasswordProtectedTransport.OriginalString }
                }
            })
        };
    }
}

#region LoginSamlUserCommand

/// <summary>
/// ReturnUrl is required and is appended to SsoConfig.BaseUrl to form the relay-state value.
/// </summary>
public sealed class LoginSamlUserCommandRequest : IRequest<LoginSamlUserCommandResponse>
{
    public required SsoConfigDto SsoConfig { get; init; }

    public required string ReturnUrl { get; init; }

    public string? TenantId { get; init; }
}
#endregion
