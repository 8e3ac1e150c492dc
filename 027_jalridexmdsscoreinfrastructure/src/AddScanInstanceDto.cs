/*
 * Request bodies for adding a scan instance to a pool and for adding a pool. The type fields of
 * both use ScanInstanceTypeDto.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class AddScanInstanceDto
{
    /// <summary>
    /// required means every object initializer must set ScanPoolId and Url; ApiKey and Timeout may
    /// stay null.
    /// </summary>
    public required string ScanPoolId { get; set; }
    public required string Url { get; set; }
    public string? ApiKey { get; set; }
    public TimeSpan? Timeout { get; set; }
    /// <summary>
    /// EnumDataType makes DataAnnotations validation reject a number that is not a defined
    /// ScanInstanceTypeDto member.
    /// </summary>
    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public ScanInstanceTypeDto ScanInstanceType { get; set; }
}

[Serializable]
public sealed class AddScanPoolDto
{
    public required string Name { get; set; }
    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public ScanInstanceTypeDto ScanPoolType { get; set; }
    public bool IsDefault { get; set; }
}
