using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Serialized DTO describing one scan server and how it is reached.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class ScanInstanceDto
{
    /// <summary>
    ///     Represent a id.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Id of the pool that this instance belongs to.
    /// </summary>
    public required string ScanPoolId { get; set; }

    /// <summary>
    ///     Represent a url.
    /// </summary>
    public required string Url { get; set; }

    /// <summary>
    ///     Represent a apiKey.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    ///     Represent a scan request timeout.
    /// </summary>
    public TimeSpan Timeout { get; set; }

    /// <summary>
    /// The data annotation rejects numeric values that are not defined members of the enum, when
    /// the model is validated.
    /// </summary>
    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public ScanInstanceTypeDto ScanInstanceType { get; set; }
}
