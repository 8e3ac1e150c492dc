/*
 * Carries one scan pool for import with a required id, name and type; IsDefault stays false unless
 * it is set.
 */
using System.ComponentModel.DataAnnotations;

using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class ImportScanPoolDto
{
    public required string Id { get; set; }
    public required string Name { get; set; }

    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public required ScanInstanceTypeDto ScanPoolType { get; set; }

    public bool IsDefault { get; set; } = false;
}
