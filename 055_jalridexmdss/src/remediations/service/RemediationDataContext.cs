/*
 * Bundles the data for one remediation: the object action, the remediation, its workflow and
 * whether the object was scanned. One subclass adds nothing; the other adds a scan instance id.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service
{
    internal class RemediationDataContextBase
    {
        /// <summary>
        /// Because these properties are required, every object initializer must assign each of
        /// them, including those declared in subclasses.
        /// </summary>
        public required ObjectRemediationActionDto ObjectRemediationAction { get; set; }
        public required RemediationDto Remediation { get; set; }
        public required WorkflowDto WorkflowDto { get; set; }

        public required bool IsObjectScanned { get; set; }

    }

    internal sealed class DiscoveryRemediationDataContext : RemediationDataContextBase
    {

    }

    internal class RemediationDataContext : RemediationDataContextBase
    {
        public required string ScanInstanceId { get; set; }

    }
}
