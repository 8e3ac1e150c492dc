/*
 * Describes a scan pool with its name, type, default flag and instances, plus extensions for
 * update detection and for clearing instance API keys.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class ScanPoolDto
{
    public required string Id { get; set; }

    public required string Name { get; set; }
    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public ScanInstanceTypeDto ScanPoolType { get; set; }
    public bool IsDefault { get; set; }
    public IEnumerable<ScanInstanceDto>? ScanInstances { get; set; }
}

public static class ScanPoolDtoExtensions
{
    /// <summary>
    /// Only the name is compared, ordinally, so changes to type, default flag or instances are
    /// never reported.
    /// </summary>
    public static bool NeedsUpdate(this ScanPoolDto current, ScanPoolDto updated)
    {
        return !string.Equals(current.Name, updated.Name, StringComparison.Ordinal);
    }

    public static void HideSensitiveData(this ScanPoolDto current)
    {
        // A null instance list does nothing; otherwise each enumerated instance has its ApiKey
        // cleared.
        current.ScanInstances?.ToList().ForEach(instance => instance.HideSensitiveData());
    }
}
