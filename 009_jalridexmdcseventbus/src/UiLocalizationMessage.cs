/*
 * Default text for the same-named key in UiLocalizationKey. The property is expression-bodied, so
 * each read returns the literal.
 */
namespace jalridex.mdcs.eventbus
{
    internal static class UiLocalizationMessage
    {
        public static string FailedToCommunicateWithDestinationService => "An internal communication error occurred. If the issue persists, please contact JALRIDEX support center.";
    }
}
