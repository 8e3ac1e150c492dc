/*
 * Immutable header holding a scan result's id, instance URL and possibly-null update time.
 */
using System;

namespace jalridex.mdss.database.common
{
    /// <summary>
    /// Record equality compares all three fields by value.
    /// </summary>
    public record CoreScanResultHeader(string Id, DateTime? LastUpdated, string ScanInstanceUrl);
}
