/*
 * Holds default tag keys and result values used when tagging files; internal, so only this
 * assembly can read them.
 */
namespace jalridex.mdss.core.infrastructure
{
    internal static class FileTaggingConstants
    {
        /// <summary>
        /// Each key string spells the name of a FileTagType member exactly.
        /// </summary>
        public const string DefaultMetaDefenderResultKey = "MetaDefenderResult";
        public const string DefaultMetaDefenderFileIdKey = "MetaDefenderFileId";
        public const string DefaultMetaDefenderAnalysisTimestampKey = "MetaDefenderAnalysisTimestamp";

        /// <summary>
        /// Result values are display labels for clean, infected, suspicious, allowlisted,
        /// blocklisted, vulnerable and sensitive-data outcomes.
        /// </summary>
        public const string DefaultNoThreatDetectedValue = "No Threat Detected";
        public const string DefaultInfectedValue = "Infected";
        public const string DefaultSuspiciousValue = "Suspicious";
        public const string DefaultScanSkippedOrAllowlistedValue = "Allowlisted";
        public const string DefaultScanSkippedOrBlocklistedValue = "Blocklisted";
        public const string DefaultPotentiallyVulnerableFileValue = "Potentially Vulnerable File";
        public const string DefaultSensitiveDataFoundValue = "Sensitive Data Found";
    }
}
