/*
 * Decides whether a scanned file counts as blocked for move/delete remediation, using the
 * storage's remediation config and the file's scan result. Under the configurable strategy,
 * malicious content always blocks. Vulnerabilities or sensitive data block only when their own
 * flag is also on. Under the strict strategy, a file blocks whenever its scan result reports
 * blocked. The checks run in order and the first match returns true.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.post.actions.service;

internal static class BlockedFileHelper
{
    public static bool IsBlocked(PostActionData postActionData)
    {
        var moveDeleteRemediation = postActionData.Storage.ScanConfig
            .PostActionsScanConfig.MoveDeleteRemediationConfig;

        // The null-conditional lets File be null, so the scan result can be null here; each
        // predicate below receives that null as it is.
        var fileScanResult = postActionData.File?.ScanResult;

        if (IfFileHasVulnerabilitiesAndNeedsToBeTreatedAsBlocked(moveDeleteRemediation, fileScanResult))
        {
            return true;
        }

        if (IfFileHasSensitiveDataAndNeedsToBeTreatedAsBlocked(moveDeleteRemediation, fileScanResult))
        {
            return true;
        }

        // Unlike the two checks above, this one needs no per-category flag: enabling the
        // configurable strategy alone is enough.
        if (IsFileHasMaliciousContent(moveDeleteRemediation, fileScanResult))
        {
            return true;
        }

        // Example: with the strict strategy on and a scan result that reports blocked, this
        // returns true even when none of the three configurable checks matched.
        if (moveDeleteRemediation.IsStrictFileBlockingStrategyEnabled() && fileScanResult.IsBlocked())
        {
            return true;
        }

        return false;
    }

    private static bool IsFileHasMaliciousContent(models.MoveDeleteRemediationConfig moveDeleteRemediationConfig, models.CoreScanResult? fileScanResult)
    {
        return moveDeleteRemediationConfig.IsConfigurableFileBlockingStrategyEnabled() && fileScanResult.HasMaliciousContent();
    }

    private static bool IfFileHasSensitiveDataAndNeedsToBeTreatedAsBlocked(models.MoveDeleteRemediationConfig moveDeleteRemediationConfig, models.CoreScanResult? fileScanResult)
    {
        return moveDeleteRemediationConfig.IsConfigurableFileBlockingStrategyEnabled() &&
               moveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked &&
               fileScanResult.HasSensitiveData();
    }

    private static bool IfFileHasVulnerabilitiesAndNeedsToBeTreatedAsBlocked(models.MoveDeleteRemediationConfig moveDeleteRemediationConfig, models.CoreScanResult? fileScanResult)
    {
        return moveDeleteRemediationConfig.IsConfigurableFileBlockingStrategyEnabled() &&
               moveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked &&
               fileScanResult.HasVulnerabilities();
    }
}
