/*
 * Sealed log-capable bus message carrying only a required account id string.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class DeleteAccountEvent : EventBusInternalLogMessage
{
    public required string AccountId { get; set; }
}
