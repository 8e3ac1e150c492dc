/*
 * Defines rollback messages: an abstract base carrying one required Id, registered for polymorphic
 * JSON so that each subclass serializes with its class name as the discriminator.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Serializing through the base works only for a type listed here; when reading, a listed
/// discriminator resolves to that class and an unknown one fails.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(RollbackAccountsEvent), typeDiscriminator: nameof(RollbackAccountsEvent))]
[JsonDerivedType(typeof(RollbackApiKeysEvent), typeDiscriminator: nameof(RollbackApiKeysEvent))]
[JsonDerivedType(typeof(RollbackSmtpEvent), typeDiscriminator: nameof(RollbackSmtpEvent))]
[JsonDerivedType(typeof(RollbackRabbitMQHeadersEvent), typeDiscriminator: nameof(RollbackRabbitMQHeadersEvent))]
[JsonDerivedType(typeof(RollbackSsoEvent), typeDiscriminator: nameof(RollbackSsoEvent))]
[JsonDerivedType(typeof(RollbackLicenseEvent), typeDiscriminator: nameof(RollbackLicenseEvent))]
[JsonDerivedType(typeof(RollbackTokensEvent), typeDiscriminator: nameof(RollbackTokensEvent))]
[JsonDerivedType(typeof(RollbackAccountScanWorkflowSnapshotsEvent), typeDiscriminator: nameof(RollbackAccountScanWorkflowSnapshotsEvent))]
[JsonDerivedType(typeof(RollbackAccountRemediationsEvent), typeDiscriminator: nameof(RollbackAccountRemediationsEvent))]
[JsonDerivedType(typeof(RollbackScanWorkflowSnapshotRemediationsEvent), typeDiscriminator: nameof(RollbackScanWorkflowSnapshotRemediationsEvent))]
public abstract class ReEncryptionRollbackEvent : EventBusInternalMessage
{
    /// <summary>
    /// Required, so object initializers and incoming JSON must supply it.
    /// </summary>
    public required string Id { get; set; }
}

/// <summary>
/// Subclasses with no members; as with the promote events, only the type tells one rollback from
/// another.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackAccountsEvent : ReEncryptionRollbackEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackSmtpEvent : ReEncryptionRollbackEvent;
