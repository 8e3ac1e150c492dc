/*
 * Processes the SAML response that the identity provider sends back after login. The handler first
 * reads it through the request's binding into a Saml2AuthnResponse that is built from the tenant's
 * SAML configuration. It then checks the status and unbinds the full message. Next it adds claims
 * taken from the SSO configuration and the tenant, and picks a return URL from the relay state,
 * limited to the configured base URL. Each failure is logged and mapped to the same
 * AnErrorHasOccurred reply with a generic message. All results are returned as completed tasks,
 * with no awaits.
 */
using ITfoxtec.Identity.Saml2.Schemas;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using jalridex.mdss.singlesignon;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using Serilog;

namespace jalridex.mdss.identity.service;

public class ConsumeSamlAssertionsCommandHandler : IRequestHandler<ConsumeSamlAssertionsCommandRequest, ConsumeSamlAssertionsCommandResponse>
{
    /// <summary>
    /// This key must match the relay-state key that LoginSamlUserCommandHandler writes, or the
    /// return URL falls back to the base URL.
    /// </summary>
    private const string ReturnUrlQueryParameter = "ReturnUrl";

    /// <summary>
    /// handler for <see cref="ConsumeSamlAssertionsCommandRequest"/>
    /// </summary>
    public Task<ConsumeSamlAssertionsCommandResponse> Handle(ConsumeSamlAssertionsCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The response object takes this tenant's Saml2Configuration, which the binding uses when
        // reading and unbinding.
        var saml2AuthnResponse = new Saml2AuthnResponse(request.MdssSaml2Configuration.Saml2Configuration);

        try
        {
            // ReadSamlResponse runs before the status check, because Status is only known after
            // reading.
            request.HttpRequest.Binding.ReadSamlResponse(request.HttpRequest, saml2AuthnResponse);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to read SAML response.");
            return Task.FromResult(new ConsumeSamlAssertionsCommandResponse
            {
                Result = ConsumeSamlAssertionsCommandResponse.ResultType.AnErrorHasOccurred,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            });
        }

        // A non-success status stops here, before Unbind processes the assertion.
        if (saml2AuthnResponse.Status != Saml2StatusCodes.Success)
        {
            Log.Error("Received non success SAML response status: {Status}", saml2AuthnResponse.Status);
            return Task.FromResult(new ConsumeSamlAssertionsCommandResponse
            {
                Result = ConsumeSamlAssertionsCommandResponse.ResultType.AnErrorHasOccurred,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            });
        }

        try
        {
            // Unbind processes the full message, which fills ClaimsIdentity and Saml2SecurityToken
            // that the following steps use.
            request.HttpRequest.Binding.Unbind(request.HttpRequest, saml2AuthnResponse);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to unbind SAML response.");
            return Task.FromResult(new ConsumeSamlAssertionsCommandResponse
            {
                Result = ConsumeSamlAssertionsCommandResponse.ResultType.AnErrorHasOccurred,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            });
        }
        // The provider name and the configured admin and read-only role names are added as claims,
        // so they travel with the identity. An enum's ToString gives its member name.
        saml2AuthnResponse.ClaimsIdentity.AddClaim(new Claim("AuthProvider", request.MdssSaml2Configuration.SsoConfig.SsoProvider.ToString()));
        saml2AuthnResponse.ClaimsIdentity.AddClaim(new Claim("MdssAdminRoleName", request.MdssSaml2Configuration.SsoConfig.AdministratorRoleName));
        saml2AuthnResponse.ClaimsIdentity.AddClaim(new Claim("MdssReadonlyRoleName", request.MdssSaml2Configuration.SsoConfig.ReadonlyRoleName));
        // The tenant claim is added only for a non-blank tenant id. A null, empty or whitespace
        // value adds nothing.
        if (!string.IsNullOrWhiteSpace(request.TenantId))
        {
            saml2AuthnResponse.ClaimsIdentity.AddClaim(new Claim("TenantId", request.TenantId));
        }

        if (saml2AuthnResponse.Saml2SecurityToken == null)
        {
            Log.Error("Received null SAML security token from the identity provider.");
            return Task.FromResult(new ConsumeSamlAssertionsCommandResponse
            {
                Result = ConsumeSamlAssertionsCommandResponse.ResultType.AnErrorHasOccurred,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            });
        }

        // If relay state has no ReturnUrl entry, or the entry fails IsWithinBaseUrl, the reply
        // uses the base URL with one slash appended.
        var relayStateQuery = request.HttpRequest.Binding.GetRelayStateQuery();
        if (!relayStateQuery.TryGetValue(ReturnUrlQueryParameter, out string? returnUrl)
            || !IsWithinBaseUrl(returnUrl, request.MdssSaml2Configuration.SsoConfig.BaseUrl))
            returnUrl = request.MdssSaml2Configuration.SsoConfig.BaseUrl + "/";

        return Task.FromResult(new ConsumeSamlAssertionsCommandResponse
        {
            Result = ConsumeSamlAssertionsCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            AuthResponse = saml2AuthnResponse,
            ReturnUrl = returnUrl
        });
    }

    /// <summary>
    /// The base URL is normalised to exactly one trailing slash, and both values must parse as
    /// absolute URIs. Example: a base ending in /app becomes /app/. Then /app/page passes through
    /// IsBaseOf and /apps fails. The bare /app passes only through the case-insensitive equality
    /// test, because IsBaseOf of /app/ rejects it. Null or empty input on either side returns
    /// false.
    /// </summary>
    private static bool IsWithinBaseUrl(string? returnUrl, string? baseUrl)
    {
        if (string.IsNullOrEmpty(returnUrl) || string.IsNullOrEmpty(baseUrl))
            return false;

        if (!Uri.TryCreate(baseUrl.TrimEnd('/') + "/", UriKind.Absolute, out Uri? baseUri)
            || !Uri.TryCreate(returnUrl, UriKind.Absolute, out Uri? target))
            return false;

        return string.Equals(returnUrl, baseUrl, StringComparison.OrdinalIgnoreCase) || baseUri.IsBaseOf(target);
    }
}

#region ConsumeSamlAssertionsCommand

/// <summary>
/// TenantId is optional. When it is blank, no TenantId claim is added.
/// </summary>
public sealed class ConsumeSamlAssertionsCommandRequest : IRequest<ConsumeSamlAssertionsCommandResponse>
{
    public required MdssSaml2Configuration MdssSaml2Configuration { get; init; }

    public required ITfoxtec.Identity.Saml2.Http.HttpRequest HttpRequest { get; init; }

    public string? TenantId { get; init; }
}
#endregion
