/*
 * Checks an SSO update request before it is applied and returns an UpdateSsoConfigCommandResponse
 * whose Result is Success, or Error with a message key. Disabled SSO passes with no checks.
 * Otherwise the administrator and read-only role names must differ, and the remaining checks
 * depend on SsoType. OpenID Connect needs a client id and secret, no certificate content, and an
 * Authority whose authorization endpoint the injected retriever can resolve. SAML2 goes to
 * ValidateSaml2, which needs a loadable certificate and either federation metadata fetched from
 * the Authority or explicit login, logout and issuer values.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using MediatR;
using Microsoft.Extensions.Configuration;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.singlesignon;
using Serilog;

namespace jalridex.mdss.identity.service;

/// <inheritdoc cref="ISsoConfigValidator" />
public sealed class SsoConfigValidator : ISsoConfigValidator
{
    /// <summary>
    /// Used to test that the Authority yields an authorization endpoint during OpenID Connect
    /// validation.
    /// </summary>
    private IOpenIdConnectEndpointRetriever _openIdConnectEndpointRetriever;
    /// <summary>
    /// Handed to the SAML2 metadata reader so it can fetch the federation metadata document over
    /// HTTP.
    /// </summary>
    private IHttpClientFactory _httpClientFactory;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SsoConfigValidator" />
    /// </summary>
    /// <param name="openIdConnectEndpointRetriever">
    ///     <see cref="IOpenIdConnectEndpointRetriever" /> interface for retrieving
    ///     endpoints about a remote domain
    /// </param>
    public SsoConfigValidator(IOpenIdConnectEndpointRetriever openIdConnectEndpointRetriever, IHttpClientFactory httpClientFactory)
    {
        _openIdConnectEndpointRetriever = openIdConnectEndpointRetriever;
        _httpClientFactory = httpClientFactory;
    }

    /// <inheritdoc />
    public async Task<UpdateSsoConfigCommandResponse> Validate(UpdateSsoConfigCommandRequest request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // When SSO is being turned off, none of the other fields are checked, so blank client ids,
        // URLs or certificates are accepted.
        if (!request.IsEnabled)
        {
            return new UpdateSsoConfigCommandResponse
            {
                Result = Response.ResultType.Success
            };
        }

        // Role names are compared ignoring case under the current culture, so "Admin" and "ADMIN"
        // count as identical and are rejected.
        if (request.AdministratorRoleName.Equals(request.ReadonlyRoleName, StringComparison.CurrentCultureIgnoreCase))
        {
            return new UpdateSsoConfigCommandResponse
            {
                Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_SSO_CONFIG_FAILED_INVALID_ROLE_NAMES",
                ResponseMessage =
                    "Unable to update the SSO configuration. Please use non-identical role names."
            };
        }

        // SsoType is an int on the request, so each case compares against the enum value cast to
        // int, and any other integer falls to default.
        switch (request.SsoType)
        {
            case (int)SingleSignOnType.OpenIdConnect:
                // Client id and secret must be non-blank, and certificate content must be blank,
                // because certificates are accepted only on the SAML2 path.
                if (string.IsNullOrWhiteSpace(request.ClientId) ||
                    string.IsNullOrWhiteSpace(request.ClientSecret) ||
                    !string.IsNullOrWhiteSpace(request.IdentityProviderCertificate.Content))
                {
                    return new UpdateSsoConfigCommandResponse
                    {
                        Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                        ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
                        ResponseMessage =
                            "One or multiple SSO properties failed to initialize"
                    };
                }

                try
                {
                    // Any exception while resolving the authorization endpoint at the Authority is
                    // reported as an invalid Authority URL.
                    var authorizationEndpoint = await _openIdConnectEndpointRetriever
                        .GetEndpoint(request.Authority, OpenIdConnectEndpoint.AuthorizationEndpoint,
                            cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Error(
                        ex,
                        "({LibraryName}) Validation of SSO configuration failed",
                        LoggerName.ApplicationClient);
                    return new UpdateSsoConfigCommandResponse
                    {
                        Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                        ResponseKey = "REST_API_MSG_UPDATE_SSO_CONFIG_FAILED_INVALID_AUTHORITY_URL",
                        ResponseMessage =
                            "Unable to update the SSO configuration. Please check the Authority URL."
                    };
                }
                // Leaving the switch here reaches the shared Success return at the end of the
                // method.
                break;
            case (int)SingleSignOnType.Saml2:
                // The helper's response is returned directly, so the SAML2 path never reaches the
                // shared Success return.
                return await ValidateSaml2(request, cancellationToken);
            default:
                // Logs the unrecognized integer value before rejecting the request with the
                // generic invalid-properties key.
                Log.Error(
                    "({LibraryName}) Validation of SSO configuration failed. Unknown SSO type ({SsoType})",
                    LoggerName.ApplicationClient,
                    request.SsoType);
                return new UpdateSsoConfigCommandResponse
                {
                    Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
                    ResponseMessage =
                        "One or multiple SSO properties failed to initialize"
                };
        }

        return new UpdateSsoConfigCommandResponse
        {
            Result = Response.ResultType.Success
        };
    }

    /// <summary>
    /// Runs the SAML2 checks from cheapest to most costly: required fields, then certificate
    /// parsing, then an HTTP fetch of federation metadata. The first failure returns an Error
    /// response.
    /// </summary>
    private async Task<UpdateSsoConfigCommandResponse> ValidateSaml2(UpdateSsoConfigCommandRequest request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Certificate content and Authority are required whether or not metadata is available,
        // because the metadata URL below is built from Authority.
        if (string.IsNullOrWhiteSpace(request.IdentityProviderCertificate.Content) ||
            string.IsNullOrWhiteSpace(request.Authority))
        {
            return new UpdateSsoConfigCommandResponse
            {
                Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
                ResponseMessage =
                    "One or multiple SSO properties failed to initialize"
            };
        }
        try {
            // Converts the certificate text to bytes with ASCII encoding and loads it only to
            // confirm that it parses. Any loader exception becomes an invalid-properties error.
            System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(
                System.Text.Encoding.ASCII.GetBytes(request.IdentityProviderCertificate.Content)
            );
        } catch (Exception ex)
        {
            Log.Error(ex, "Invalid certificate sent for SAML SSO config.");
            return new UpdateSsoConfigCommandResponse
            {
                Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
                ResponseMessage =
                    "One or multiple SSO properties failed to initialize"
            };
        }
        EntityDescriptor entityDescriptor = new EntityDescriptor();
        // Starts by assuming metadata will be usable. It is cleared when the fetch throws or
        // returns no IdP SSO descriptor.
        bool isUsingFederationMetadata = true;
        try
        {
            // Appends the fixed federation metadata path to Authority exactly as given and reads
            // the IdP descriptor through the injected HTTP client factory.
            await entityDescriptor.ReadIdPSsoDescriptorFromUrlAsync(_httpClientFactory, new Uri(request.Authority + "/FederationMetadata/2007-06/FederationMetadata.xml"));
            if (entityDescriptor.IdPSsoDescriptor == null)
            {
                isUsingFederationMetadata = false;
            }
        }
        catch (Exception) 
        {
            // Fetch or parse failures are not reported. They only switch validation to the
            // explicit-field check below.
            isUsingFederationMetadata = false;
        }
        if (!isUsingFederationMetadata)
        {
            // Without usable metadata, the login URL, logout URL and issuer must all be supplied
            // by the request.
            if (string.IsNullOrWhiteSpace(request.IdentityProviderLoginUrl) ||
            string.IsNullOrWhiteSpace(request.IdentityProviderLogoutUrl) ||
            string.IsNullOrWhiteSpace(request.IdentityProviderIssuer))
            {
                return new UpdateSsoConfigCommandResponse
                {
                    Result = UpdateSsoConfigCommandResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
                    ResponseMessage =
                        "One or multiple SSO properties failed to initialize"
                };
            }
        }
        // Reached when metadata was read, or when all three explicit fields are present.
        return new UpdateSsoConfigCommandResponse
        {
            Result = Response.ResultType.Success
        };
    }
}
