/*
 * Bus message bundling a protocol type, credentials string, group and account ids and a sequence
 * of NewStorage entries, all required, plus an optional VendorType.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ProcessAccountStorageUnitsEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; set; }
    public required string Credentials { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
    /// <summary>
    /// Typed as IEnumerable, so a lazily built sequence is evaluated again by each reader that
    /// enumerates it.
    /// </summary>
    public required IEnumerable<NewStorage> Storages { get; set; }
    public VendorType? VendorType { get; set; }
}
