/*
 * Sealed log-capable bus message carrying one required ImportAccountDto, which an object
 * initializer must set.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ImportAccountEvent : EventBusInternalLogMessage
{
    public required ImportAccountDto Account { get; set; }
}
