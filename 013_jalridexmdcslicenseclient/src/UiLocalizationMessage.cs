/*
 * Holds fixed English message strings describing outcomes of license requests, such as success, a
 * missing license, activation, deactivation and a licensing-service network error.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.license.client;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationMessage
{
    /// <summary>
    /// Each value is a compile-time constant, so reading one needs no instance and allocates
    /// nothing.
    /// </summary>
    public const string SuccessfulRequest = "Successful request";
    public const string LicenseNotFound = "No license found";
    public const string LicenseDeactivationSuccessful = "Successfully deactivated this product";
    public const string LicenseActivationSuccess = "Successfully activated this product";
    public const string LicenseActivationFailed = "Failed to activate this product";
    public const string LicenseActionFailedServiceNetworkError = "Unable to perform license action because the network request made to the licensing service returned an error";
}
