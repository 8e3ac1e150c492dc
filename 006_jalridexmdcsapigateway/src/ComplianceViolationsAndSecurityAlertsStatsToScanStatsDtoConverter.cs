/*
 * Flattens a scan statistics model into the DTO sent to clients. Six count and percentage-increase
 * pairs are copied as they are: GDPR, HIPAA and PCI DSS violations, and malware, PII and
 * vulnerability alerts. The high-risk account list is projected into account DTOs.
 */
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class ComplianceViolationsAndSecurityAlertsStatsToScanStatsDtoConverter
    {
        public static ScanStatsDto Convert(ScanStats scanStats)
        {
            // HighRiskAccounts is a deferred LINQ Select, so accounts are projected each time the
            // DTO's sequence is enumerated. A null HighRiskAccounts throws ArgumentNullException
            // here, and a null scanStats throws NullReferenceException.
            return new ScanStatsDto
            {
                GdprComplianceViolationsCount = scanStats.GdprComplianceViolationsCount,
                GdprComplianceViolationsPercentageIncrease = scanStats.GdprComplianceViolationsPercentageIncrease,

                HipaaComplianceViolationsCount = scanStats.HipaaComplianceViolationsCount,
                HipaaComplianceViolationsPercentageIncrease = scanStats.HipaaComplianceViolationsPercentageIncrease,

                MalwareSecurityAlertsCount = scanStats.MalwareSecurityAlertsCount,
                MalwareSecurityAlertsPercentageIncrease = scanStats.MalwareSecurityAlertsPercentageIncrease,

                PciDssComplianceViolationsCount = scanStats.PciDssComplianceViolationsCount,
                PciDssComplianceViolationsPercentageIncrease = scanStats.PciDssComplianceViolationsPercentageIncrease,

                PiiSecurityAlertsCount = scanStats.PiiSecurityAlertsCount,
                PiiSecurityAlertsPercentageIncrease = scanStats.PiiSecurityAlertsPercentageIncrease,

                VulnerabilitiesSecurityAlertsCount = scanStats.VulnerabilitiesSecurityAlertsCount,
                VulnerabilitiesSecurityAlertsPercentageIncrease = scanStats.VulnerabilitiesSecurityAlertsPercentageIncrease,
                
                HighRiskAccounts = scanStats.HighRiskAccounts.Select(e => new HighRiskAccountDto()
                {
                    BlockedFilesCount = e.BlockedFilesCount,
                    DisplayName = e.DisplayName,
                    Id = e.Id
                })
            };
        }
    }
}
