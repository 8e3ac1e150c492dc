/*
 * Describes a scan pool: its id, name, instance type, whether it is the default pool, and its scan
 * instances.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdcs.scanning;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class ScanPoolDto
{
    public required string Id { get; set; }
    
    public required string Name { get; set; }
    
    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public ScanInstanceTypeDto ScanPoolType { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// May be null when a pool has no instances.
    /// </summary>
    public IEnumerable<ScanInstanceDto>? ScanInstances { get; set; }
}
