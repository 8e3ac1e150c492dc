/*
 * Per-scan statistics: counts of PCI DSS, HIPAA and GDPR compliance violations and of malware,
 * vulnerability and PII alerts. Each count has a matching percentage increase, and there is also a
 * list of high-risk accounts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ScanStatsDto
    {
        #region Properties
        [DataMember]
        public long PciDssComplianceViolationsCount { get; set; }

        [DataMember]
        public long HipaaComplianceViolationsCount { get; set; }

        [DataMember]
        public long GdprComplianceViolationsCount { get; set; }

        [DataMember]
        public long MalwareSecurityAlertsCount { get; set; }

        [DataMember]
        public long VulnerabilitiesSecurityAlertsCount { get; set; }

        [DataMember]
        public long PiiSecurityAlertsCount { get; set; }

        /// <summary>
        /// The six percentage increases are longs, so they carry whole percentages only.
        /// </summary>
        [DataMember]
        public long PciDssComplianceViolationsPercentageIncrease { get; set; }

        [DataMember]
        public long HipaaComplianceViolationsPercentageIncrease { get; set; }

        [DataMember]
        public long GdprComplianceViolationsPercentageIncrease { get; set; }

        [DataMember]
        public long MalwareSecurityAlertsPercentageIncrease { get; set; }

        [DataMember]
        public long VulnerabilitiesSecurityAlertsPercentageIncrease { get; set; }

        [DataMember]
        public long PiiSecurityAlertsPercentageIncrease { get; set; }

        /// <summary>
        /// Each entry names an account and gives its blocked-file count.
        /// </summary>
        [DataMember]
        public IEnumerable<HighRiskAccountDto> HighRiskAccounts { get; set; }
        #endregion
    }
}
