using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Provides localized UI messages used in the event bus.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationMessage
{
    /// <summary>
    /// Message shown when communication with the destination service fails.
    /// </summary>
    public static string FailedToCommunicateWithDestinationService => "An internal communication error occurred. If the issue persists, please contact JALRIDEX support center.";
}
