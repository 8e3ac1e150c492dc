/*
 * Sealed log-capable bus message carrying only a required group id string.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

using System.Diagnostics.CodeAnalysis;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class DeleteGroupEvent : EventBusInternalLogMessage
{
    public required string GroupId { get; set; }
}
