/*
 * Translates a remediation's Type and HandlingType into the ObjectActionType used to record what
 * happened to an object. For the allowed, blocked, sanitized, DeepCdr and discovered remediation
 * types, the result depends on both values; FileTagging and ScanFileVersions each map to one
 * action regardless of HandlingType. Combinations without a mapping raise ArgumentException
 * instead of returning a value.
 */
namespace jalridex.mdss.core.infrastructure
{
    public static class RemediationDtoExtensions
    {
        /// <summary>
        /// Each arm pairs a RemediationType with a when-guard on HandlingType; for example,
        /// BlockedFileRemediation with Copy yields BlockedCopied, and
        /// AllowedSanitizedFileRemediation with Delete yields AllowedSanitizedDeleted. The result
        /// members do not follow one naming pattern (BlockedDelete and DiscoveredDelete sit beside
        /// AllowedDeleted), so a new arm must name the existing member exactly.
        /// </summary>
        public static ObjectActionType GetObjectActionTypeByRemediation(this RemediationDto remediation)
        {
            // Arms are tried in order, but within each Type the guards cover distinct HandlingType
            // values, so their order does not change the result. DeleteEmptyFoldersRemediation has
            // its own arm throwing the same ArgumentException as the default arm. Both messages
            // name only Type, not HandlingType, so a DeepCdr remediation whose HandlingType
            // matches none of its guards reports just DeepCdr. A new RemediationType or
            // HandlingType needs a new arm here, or callers get the exception.
            return remediation.Type switch
            {
                RemediationType.AllowedFileRemediation when remediation.HandlingType == RemediationHandlingType.Move =>
                    ObjectActionType.AllowedMoved,
                RemediationType.AllowedFileRemediation when remediation.HandlingType == RemediationHandlingType.Copy =>
                    ObjectActionType.AllowedCopied,
                RemediationType.AllowedFileRemediation when remediation.HandlingType == RemediationHandlingType.Keep =>
                    ObjectActionType.AllowedKept,
                RemediationType.AllowedFileRemediation when remediation.HandlingType == RemediationHandlingType.Delete =>
                    ObjectActionType.AllowedDeleted,
                RemediationType.BlockedFileRemediation when remediation.HandlingType == RemediationHandlingType.Move =>
                    ObjectActionType.BlockedMoved,
                RemediationType.BlockedFileRemediation when remediation.HandlingType == RemediationHandlingType.Delete =>
                    ObjectActionType.BlockedDelete,
                RemediationType.BlockedFileRemediation when remediation.HandlingType == RemediationHandlingType.Keep =>
                    ObjectActionType.BlockedKept,
                RemediationType.BlockedFileRemediation when remediation.HandlingType == RemediationHandlingType.Copy =>
                    ObjectActionType.BlockedCopied,
                RemediationType.AllowedSanitizedFileRemediation when
                    remediation.HandlingType == RemediationHandlingType.Move => ObjectActionType.AllowedSanitizedMoved,
                RemediationType.AllowedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Copy => ObjectActionType.AllowedSanitizedCopied,
                RemediationType.AllowedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Delete => ObjectActionType.AllowedSanitizedDeleted,
                RemediationType.AllowedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Keep => ObjectActionType.AllowedSanitizedKept,
                RemediationType.BlockedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Move => ObjectActionType.BlockedSanitizedMoved,
                RemediationType.BlockedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Copy => ObjectActionType.BlockedSanitizedCopied,
                RemediationType.BlockedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Delete => ObjectActionType.BlockedSanitizedDeleted,
                RemediationType.BlockedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Keep => ObjectActionType.BlockedSanitizedKept,
                RemediationType.FileTagging => ObjectActionType.Tagging,
                // A sanitize (Deep CDR) remediation records the Cdr actions, which 055's log maps back to DeepCdr.
                RemediationType.DeepCdr when remediation.HandlingType == RemediationHandlingType.Move => ObjectActionType.CdrQuarantine,
                RemediationType.DeepCdr when remediation.HandlingType == RemediationHandlingType.Copy => ObjectActionType.CdrCopy,
                RemediationType.DeepCdr when remediation.HandlingType == RemediationHandlingType.Delete => ObjectActionType.CdrDelete,
                RemediationType.DeepCdr when remediation.HandlingType == RemediationHandlingType.Keep => ObjectActionType.CdrAcknowledge,
                RemediationType.DeleteEmptyFoldersRemediation => throw new ArgumentException(
                    $"Unsupported PostActionType for ObjectActionType conversion ({remediation.Type})."),
                RemediationType.ScanFileVersions =>
                    ObjectActionType.ScanFileVersions,
                RemediationType.DiscoveredFileRemediation when remediation.HandlingType == RemediationHandlingType.Move =>
                    ObjectActionType.DiscoveredMoved,
                RemediationType.DiscoveredFileRemediation when remediation.HandlingType == RemediationHandlingType.Copy =>
                    ObjectActionType.DiscoveredCopied,
                RemediationType.DiscoveredFileRemediation when remediation.HandlingType == RemediationHandlingType.Keep =>
                    ObjectActionType.DiscoveredKept,
                RemediationType.DiscoveredFileRemediation when remediation.HandlingType == RemediationHandlingType
                    .Delete => ObjectActionType.DiscoveredDelete,
                _ => throw new ArgumentException(
                    $"Unsupported PostActionType for ObjectActionType conversion ({remediation.Type}).")
            };
        }
    }
}
