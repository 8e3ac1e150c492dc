/*
 * Sealed bus message with required account id, protocol type, credentials string and group id,
 * plus an optional VendorType that may be null.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class StartAccountAutodiscoveryEvent : EventBusInternalMessage
{
    public required string AccountId { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public VendorType? VendorType { get; set; }
    public required string Credentials { get; set; }
    public required string GroupId { get; set; }
}
