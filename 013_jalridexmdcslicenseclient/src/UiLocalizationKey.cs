/*
 * Constant UI localization keys returned in handler responses. Each key is built at compile time
 * from a shared prefix; for example, Success is REST_API_MSG_SUCCESS.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.license.client;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    /// <summary>
    /// Every key below embeds this prefix, so changing it renames all keys at once.
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";

    public const string Success = $"{RestApiMsg}SUCCESS";
    public const string LicenseNotFound = $"{RestApiMsg}LICENSE_NOT_FOUND";
    public const string LicenseDeactivationSuccessful = $"{RestApiMsg}LICENSE_DEACTIVATION_SUCCESSFUL";
    public const string LicenseActivationSuccess = $"{RestApiMsg}LICENSE_ACTIVATION_SUCCESS";
    public const string LicenseActivationFailed = $"{RestApiMsg}LICENSE_ACTIVATION_FAILED";
    public const string LicenseActionFailedServiceNetworkError = $"{RestApiMsg}LICENSE_ACTION_FAILED_SERVICE_NETWORK_ERROR";
}
