/*
 * Bus message with one required, init-only account id, which can be set only while the object is
 * being constructed.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class StartAutodiscoveryJobOnDemandEvent : EventBusInternalMessage
{
    public required string AccountId { get; init; }
}
