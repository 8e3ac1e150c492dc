/*
 * Describes one scan instance in a pool, with its address, optional API key, timeout and instance
 * type, plus extensions that detect edits and clear the key in place.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class ScanInstanceDto
{
    public required string Id { get; set; }

    public required string ScanPoolId { get; set; }

    public required string Url { get; set; }
    public string? ApiKey { get; set; }
    public TimeSpan Timeout { get; set; }
    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public ScanInstanceTypeDto ScanInstanceType { get; set; }

}

public static class ScanInstanceDtoExtensions
{
    /// <summary>
    /// Only ApiKey, Timeout and Url are compared, with ordinal, case-sensitive string checks, so
    /// changes to Id, pool or instance type are not reported.
    /// </summary>
    public static bool NeedsUpdate(this ScanInstanceDto current, ScanInstanceDto updated)
    {
        return !string.Equals(current.ApiKey, updated.ApiKey, StringComparison.Ordinal)
            || current.Timeout != updated.Timeout
            || !string.Equals(current.Url, updated.Url, StringComparison.Ordinal);
    }

    public static void HideSensitiveData(this ScanInstanceDto current)
    {
        current.ApiKey = null;
    }
}
