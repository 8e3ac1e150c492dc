/*
 * Sealed log-capable bus message carrying one required GroupDto, which an object initializer must
 * set before use.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ImportGroupEvent : EventBusInternalLogMessage
{
    public required GroupDto Group { get; set; }
}
