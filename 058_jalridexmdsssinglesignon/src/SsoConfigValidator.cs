/*
 * Validates an SSO update request beyond attribute-level checks. A disabled request passes without
 * any other check. An enabled request must be OpenID Connect and carry a non-blank client id and
 * secret. Its Authority must also yield an authorization endpoint from the discovery lookup.
 * Failures are returned as error responses with a message key rather than thrown.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdss.singlesignon;

/// <summary>
/// Runs the checks the attributes cannot express. A disabled configuration is accepted as it is;
/// an enabled one must be OpenID Connect, with a client id and secret, and an Authority whose
/// discovery document names an authorization endpoint.
/// </summary>
public sealed class SsoConfigValidator : ISsoConfigValidator
{
    private readonly IOpenIdConnectEndpointRetriever _openIdConnectEndpointRetriever;

    public SsoConfigValidator(IOpenIdConnectEndpointRetriever openIdConnectEndpointRetriever)
    {
        _openIdConnectEndpointRetriever = openIdConnectEndpointRetriever ?? throw new ArgumentNullException(nameof(openIdConnectEndpointRetriever));
    }

    public async Task<UpdateSsoConfigCommandResponse> Validate(UpdateSsoConfigCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A disabled request passes even if its other fields are blank or invalid.
        if (!request.IsEnabled)
        {
            return new UpdateSsoConfigCommandResponse { Result = Response.ResultType.Success };
        }

        // SsoType is an int on the request, so it is compared with the enum's integer value.
        if (request.SsoType != (int)SingleSignOnType.OpenIdConnect ||
            string.IsNullOrWhiteSpace(request.ClientId) ||
            string.IsNullOrWhiteSpace(request.ClientSecret))
        {
            return Error("REST_API_MSG_INVALID_SSO_PROPERTIES", "One or multiple SSO properties failed to initialize");
        }

        try
        {
            // The returned endpoint is discarded; only whether the lookup throws decides the
            // result.
            await _openIdConnectEndpointRetriever.GetEndpoint(request.Authority, "authorization_endpoint", cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every exception type is caught here and reported to the caller as an invalid
            // Authority URL.
            Log.Error(ex, "({libraryName}) Validation of SSO configuration failed", LoggerName.Jalridex_Mdss);
            return Error("REST_API_MSG_UPDATE_SSO_CONFIG_FAILED_INVALID_AUTHORITY_URL",
                "Unable to update the SSO configuration. Please check the Authority URL.");
        }

        return new UpdateSsoConfigCommandResponse { Result = Response.ResultType.Success };
    }

    /// <summary>
    /// Builds an Error response carrying both a message key and a fallback message.
    /// </summary>
    private static UpdateSsoConfigCommandResponse Error(string key, string message) =>
        new() { Result = Response.ResultType.Error, ResponseKey = key, ResponseMessage = message };
}
