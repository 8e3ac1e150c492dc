using System.Collections.Generic;

namespace jalridex.mdcs.models
{
    /// <summary>
    ///     Statistics about a the security aspects of a scan
    ///     <remarks>
    ///         In API responses will get its own scanQueueStats object, it is inlined here for generating fast scan statistics
    ///         from DB
    ///     </remarks>
    /// </summary>
    public sealed class ScanStats
    {
        /// <summary>
        ///     The total number of Payment Card violations
        /// </summary>
        public long PciDssComplianceViolationsCount { get; set; }

        /// <summary>
        ///     The total number of Personal health Information (PHI) violations
        /// </summary>
        public long HipaaComplianceViolationsCount { get; set; }

        /// <summary>
        ///     The total number of Personal Identifiable Information (PII) violations
        /// </summary>
        public long GdprComplianceViolationsCount { get; set; }

        /// <summary>
        ///     The total number of malware infected files
        /// </summary>
        public long MalwareSecurityAlertsCount { get; set; }

        /// <summary>
        ///     The total number of vulnerable files
        /// </summary>
        public long VulnerabilitiesSecurityAlertsCount { get; set; }

        /// <summary>
        ///     The total number of Personal Identifiable Information (PII) violations
        /// </summary>
        public long PiiSecurityAlertsCount { get; set; }

        /// <summary>
        /// Increase per category compared with an earlier period, stored as whole-number
        /// percentages.
        /// </summary>
        public long PciDssComplianceViolationsPercentageIncrease { get; set; }
        public long HipaaComplianceViolationsPercentageIncrease { get; set; }
        public long GdprComplianceViolationsPercentageIncrease { get; set; }
        public long MalwareSecurityAlertsPercentageIncrease { get; set; }
        public long VulnerabilitiesSecurityAlertsPercentageIncrease { get; set; }
        public long PiiSecurityAlertsPercentageIncrease { get; set; }
        /// <summary>
        /// Number of statistics objects that these totals were built from.
        /// </summary>
        public long TotalStatisticsObjectsCount { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can enumerate it without checking for null.
        /// </summary>
        public IEnumerable<HighRiskAccount> HighRiskAccounts { get; set; } = new List<HighRiskAccount>();
    }
}
