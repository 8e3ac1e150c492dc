/*
 * Defines the localization keys for UI REST API messages; each is the shared prefix plus a fixed
 * suffix, fixed at compile time.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.ocm;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    private const string RestApiMsg = "REST_API_MSG_";
    /// <summary>
    /// For example, Success becomes REST_API_MSG_SUCCESS.
    /// </summary>
    public const string Success = RestApiMsg + "SUCCESS";
    public const string AnErrorOccurred = RestApiMsg + "AN_ERROR_OCCURRED";
    public const string Unauthorized = RestApiMsg + "UNAUTHORIZED";
    public const string FailedToEnroll = RestApiMsg + "FAILED_TO_ENROLL";
    public const string OcmNotEnabledOnCloudDeployment = RestApiMsg + "OCM_NOT_ENABLED_ON_CLOUD_DEPLOYMENT";
}
