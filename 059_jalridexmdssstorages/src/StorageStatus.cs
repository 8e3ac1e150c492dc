/*
 * Storage status as an optional message plus an integer code cast from StatusType, with factories
 * for two common states.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using StorageStatusType = jalridex.mdss.storages.StatusType;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class StorageStatus
{
    public string? Message { get; set; }
    public required int StatusType { get; set; }

    /// <summary>
    /// Each call returns a new instance, so callers can change the result without affecting other
    /// callers.
    /// </summary>
    public static StorageStatus Operational() => new()
    {
        Message = null,
        StatusType = (int)StorageStatusType.Operational
    };

    public static StorageStatus ErrorFailedToParseStorage() => new()
    {
        StatusType = (int)StorageStatusType.Error,
        Message = "Failed to deserialize storage information"
    };

}
