/*
 * Holds plain English message texts whose member names match the keys in UiLocalizationKey, such
 * as Unauthorized and FailedToEnroll.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.ocm;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationMessage
{
    /// <summary>
    /// These are literal texts, not keys, so they need no prefix.
    /// </summary>
    public const string SuccessfulRequest = "Successful request";
    public const string AnErrorOccurred = "An error occurred";
    public const string Unauthorized = "Request is unauthorized";
    public const string FailedToEnroll = "Enrollment to OCM failed";
    public const string OcmNotEnabledOnCloudDeployment = "OCM is not enabled on Cloud Deployments";
}
