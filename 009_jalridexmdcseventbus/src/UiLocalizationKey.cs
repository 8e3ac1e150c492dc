/*
 * Key for a localizable UI message, paired by name with UiLocalizationMessage.
 */
namespace jalridex.mdcs.eventbus
{
    internal static class UiLocalizationKey
    {
        public static string FailedToCommunicateWithDestinationService => "REST_API_MSG_FAILED_TO_COMMUNICATE_WITH_DESTINATION_SERVICE";
    }
}
