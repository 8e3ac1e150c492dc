/*
 * Bundles the inputs for one object tagging step: the scan results, the block reason, a timestamp
 * and the tag configuration to apply.
 */
using jalridex.mdcs.common;
using System;

namespace jalridex.mdss.remediations
{
    [Serializable]
    public sealed class FileTaggingMetadata
    {
        public required string Timestamp { get; set; }
        public required ScanInstanceResultI ScanInstanceResultI { get; set; }
        public required ScanResult.ResultI ResultI { get; set; }
        public required string BlockedReason { get; set; }
        public required ObjectTaggingConfigMessage TaggingConfigMessage { get; set; }
    }
}
