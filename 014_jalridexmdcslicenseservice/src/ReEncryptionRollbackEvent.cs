/*
 * Abstract rollback event base over the event bus message type; any object initializer creating a
 * subclass must set Id, since it is required.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.license.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(RollbackLicenseEvent), nameof(RollbackLicenseEvent))]
public abstract class ReEncryptionRollbackEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
    protected ReEncryptionRollbackEvent() { }
}
