/*
 * Summarises per-engine scan details: counts infected engines and maps engine names to threats.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public static class ScanResultsExtensions
{
    public static int GetNumberOfInfectedEngines(this ScanResults scanResults)
    {
        // Counts only details marked Infected that also name a threat. Null ScanDetails gives 0.
        return scanResults.ScanDetails?.Count(scanDetail => scanDetail.ScanResultI == (int)ScanInstanceResultI.Infected && !string.IsNullOrWhiteSpace(scanDetail.ThreatFound)) ?? 0;
    }

    public static Dictionary<string, string> GetAvNameAndThreatFound(this ScanResults scanResults)
    {
        // ToDictionary throws if two details share an engine name.
        return scanResults.ScanDetails.ToDictionary(scanDetail => scanDetail.EngineName, scanDetail => scanDetail.ThreatFound!);
    }
}
