/*
 * Combines the scan-stats update with setting the scanning state to Completed into one update
 * definition, so both changes are applied together.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

public static class AdvancedScanOperations
{
    public static UpdateDefinition<Scan> UpdateScanStatsAndSetScanningStateCompleted(ScanStats scanStats)
    {
        return Builders<Scan>.Update.Combine(
            ScanUpdateDefinitions.ScanStats(scanStats),
            ScanUpdateDefinitions.ScanningState(ScanningState.Completed)
        );
    }
}
