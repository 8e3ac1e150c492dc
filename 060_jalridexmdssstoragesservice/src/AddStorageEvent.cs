/*
 * Sealed log-capable bus message carrying one required CreateStorageInformation payload, which an
 * object initializer must set.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AddStorageEvent : EventBusInternalLogMessage
{
    public required CreateStorageInformation StorageInformation { get; set; }
}
