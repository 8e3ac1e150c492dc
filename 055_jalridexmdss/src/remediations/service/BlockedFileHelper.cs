/*
 * Decides whether a scanned file counts as blocked under its storage's move/delete remediation
 * config. IsBlocked runs the private checks in a fixed order (vulnerabilities, then sensitive
 * data, then malicious content) and returns true on the first match. Each of these checks applies
 * only when the configurable blocking strategy is enabled. If none matches and the strict strategy
 * is enabled, the scan result's own IsBlocked decides; otherwise the answer is false.
 */
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service;

internal static class BlockedFileHelper
{
    public static bool IsBlocked(
        File    file,
        Storage storage
    )
    {
        // Every check below reads from this config and the file's scan result, so both are taken
        // once up front.
        var moveDeleteRemediationConfig = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig;
        var fileScanResult              = file.ScanResult;

        if (ObjectHasVulnerabilitiesAndNeedsToBeTreatedAsBlocked(moveDeleteRemediationConfig, fileScanResult))
        {
            return true;
        }

        if (ObjectHasSensitiveDataAndNeedsToBeTreatedAsBlocked(moveDeleteRemediationConfig, fileScanResult))
        {
            return true;
        }

        if (ObjectHasMaliciousContent(moveDeleteRemediationConfig, fileScanResult))
        {
            return true;
        }

        // Strict mode is reached only after all three configurable checks returned false.
        if (moveDeleteRemediationConfig.IsStrictFileBlockingStrategyEnabled())
        {
            return fileScanResult.IsBlocked();
        }

        return false;
    }


    /// <summary>
    /// Under the configurable strategy, malicious content blocks a file with no separate switch,
    /// unlike the two checks below.
    /// </summary>
    private static bool ObjectHasMaliciousContent(
        MoveDeleteRemediationConfig moveDeleteRemediationConfig,
        CoreScanResult              fileScanResult
    )
    {
        return moveDeleteRemediationConfig.IsConfigurableFileBlockingStrategyEnabled()
            && fileScanResult.HasMaliciousContent();
    }


    private static bool ObjectHasSensitiveDataAndNeedsToBeTreatedAsBlocked(
        MoveDeleteRemediationConfig moveDeleteRemediationConfig,
        CoreScanResult              fileScanResult
    )
    {
        return moveDeleteRemediationConfig.IsConfigurableFileBlockingStrategyEnabled()
            && moveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked
            && fileScanResult.HasSensitiveData();
    }


    /// <summary>
    /// All three conditions must hold: for example, a file with vulnerabilities is not blocked here
    /// when the flag is off.
    /// </summary>
    private static bool ObjectHasVulnerabilitiesAndNeedsToBeTreatedAsBlocked(
        MoveDeleteRemediationConfig moveDeleteRemediationConfig,
        CoreScanResult              fileScanResult
    )
    {
        return moveDeleteRemediationConfig.IsConfigurableFileBlockingStrategyEnabled()
            && moveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked
            && fileScanResult.HasVulnerabilities();
    }
}
