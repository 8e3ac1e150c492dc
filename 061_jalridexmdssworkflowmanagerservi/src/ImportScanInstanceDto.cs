/*
 * Carries one scan instance for import: its id, pool id, URL and type are required, ApiKey may be
 * null, and Timeout stays zero when unset.
 */
using System.ComponentModel.DataAnnotations;

using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class ImportScanInstanceDto
{
    public required string Id { get; set; }
    public required string ScanPoolId { get; set; }
    public required string Url { get; set; }
    public string? ApiKey { get; set; }
    public TimeSpan Timeout { get; set; }

    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public required ScanInstanceTypeDto ScanInstanceType { get; set; }
}
