/*
 * Default English error texts for checklist actions, paired by property name with the keys in
 * UiLocalizationKey. The not-found and not-enabled variants extend the generic sentence with a
 * reason.
 */
namespace jalridex.mdcs.security.checklist.service
{
    internal static class UiLocalizationMessage
    {
        public static string FailedToPerformActionOnSecurityChecklistNotFound =>
            "We were unable to perform this action on the storage security checklist. Security checklist not found.";

        public static string FailedToPerformActionOnSecurityChecklistNotEnabled =>
            "We were unable to perform this action on the storage security checklist. Security checklist not enabled.";

        public static string FailedToPerformActionOnSecurityChecklist =>
            "We were unable to perform this action on the storage security checklist.";
    }
}
