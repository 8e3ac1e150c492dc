using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Provides localization keys for UI messages used in the event bus.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    /// <summary>
    /// Even bus usually called by the midlewares of scan processing services where users can't take action to fix it at the moment.
    /// But if users are scanning directly from UI, we should show this message to the user to let them know that they can retry the scan.
    /// </summary>
    public static string FailedToCommunicateWithDestinationService => "REST_API_MSG_FAILED_TO_COMMUNICATE_WITH_DESTINATION_SERVICE";
}
