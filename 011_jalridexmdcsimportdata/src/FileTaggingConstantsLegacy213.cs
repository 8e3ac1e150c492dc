/*
 * Holds default string constants: three tag key names and seven result values. Being const, each
 * value is copied into any calling assembly at compile time, so changing one takes effect there
 * only after that caller is recompiled.
 */
namespace jalridex.mdcs.import.data
{
    internal static class FileTaggingConstantsLegacy213
    {
        public const string DefaultMetaDefenderResultKey = "MetaDefenderResult";
        public const string DefaultMetaDefenderFileIdKey = "MetaDefenderFileId";
        public const string DefaultMetaDefenderAnalysisTimestampKey = "MetaDefenderAnalysisTimestamp";

        public const string DefaultNoThreatDetectedValue = "No Threat Detected";
        public const string DefaultInfectedValue = "Infected";
        public const string DefaultSuspiciousValue = "Suspicious";
        /// <summary>
        /// The text here differs from the constant's name; callers receive this string, not the
        /// name.
        /// </summary>
        public const string DefaultScanSkippedOrAllowlistedValue = "Whitelisted";
        public const string DefaultScanSkippedOrBlocklistedValue = "Blacklisted";
        public const string DefaultPotentiallyVulnerableFileValue = "Potentially Vulnerable File";
        public const string DefaultSensitiveDataFoundValue = "Sensitive Data Found";
    }
}
