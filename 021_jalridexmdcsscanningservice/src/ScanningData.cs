/*
 * Bundles the storage, file, scan, scan instance and workflow needed for scanning; each must be
 * set at creation.
 */
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.service
{
    public sealed class ScanningData
    {
        public required NewStorage Storage { get; init; }
        public required FileDto File { get; init; }
        public required ScanDto Scan { get; init; }
        public required ScanInstanceDto ScanInstance { get; init; }
        public required WorkflowDto Workflow { get; init; }
        /// <summary>
        /// Optional passwords, which may be null when none are supplied.
        /// </summary>
        public IEnumerable<string>? Passwords { get; init; }
    }
}
