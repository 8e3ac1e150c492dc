/*
 * Sealed bus request message carrying only a required account id, which an object initializer must
 * set.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class EnumerateAccountAvailableStorageUnitsRequestEvent : EventBusInternalMessage
{
    public required string AccountId { get; set; }
}
