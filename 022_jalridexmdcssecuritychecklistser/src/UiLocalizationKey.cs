/*
 * Localization keys for checklist error messages, matched to the English texts in
 * UiLocalizationMessage by identical property names. Each getter returns the same constant string.
 */
namespace jalridex.mdcs.security.checklist.service
{
    internal static class UiLocalizationKey
    {
        public static string FailedToPerformActionOnSecurityChecklistNotFound => "REST_API_MSG_FAILED_TO_PERFORM_ACTION_ON_SECURITY_CHECKLIST_NOT_FOUND";

        public static string FailedToPerformActionOnSecurityChecklistNotEnabled => "REST_API_MSG_FAILED_TO_PERFORM_ACTION_ON_SECURITY_CHECKLIST_NOT_ENABLED";

        public static string FailedToPerformActionOnSecurityChecklist => "REST_API_MSG_FAILED_TO_PERFORM_ACTION_ON_SECURITY_CHECKLIST";
    }
}
