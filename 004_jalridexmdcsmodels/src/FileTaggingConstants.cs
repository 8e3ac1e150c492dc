/*
 * Default tag keys and tag values used when tagging scanned files. The three key strings are
 * identical to the FileTagType member names. The values are the default text for each scan
 * verdict, with separate allowlisted and blocklisted texts for skipped scans.
 */
namespace jalridex.mdcs.models
{
    internal static class FileTaggingConstants
    {
        public const string DefaultMetaDefenderResultKey = "MetaDefenderResult";
        public const string DefaultMetaDefenderFileIdKey = "MetaDefenderFileId";
        public const string DefaultMetaDefenderAnalysisTimestampKey = "MetaDefenderAnalysisTimestamp";

        public const string DefaultNoThreatDetectedValue = "No Threat Detected";
        public const string DefaultInfectedValue = "Infected";
        public const string DefaultSuspiciousValue = "Suspicious";
        public const string DefaultScanSkippedOrAllowlistedValue = "Allowlisted";
        public const string DefaultScanSkippedOrBlocklistedValue = "Blocklisted";
        public const string DefaultPotentiallyVulnerableFileValue = "Potentially Vulnerable File";
        public const string DefaultSensitiveDataFoundValue = "Sensitive Data Found";
    }
}
