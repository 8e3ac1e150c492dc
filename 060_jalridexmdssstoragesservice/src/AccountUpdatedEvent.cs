/*
 * Event-bus message pairing an account id with an AccountDto; both are required, so every object
 * initializer must set them.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class AccountUpdatedEvent : EventBusInternalMessage
{
    public required string AccountId { get; set; }
    public required AccountDto Account { get; set; }
}
