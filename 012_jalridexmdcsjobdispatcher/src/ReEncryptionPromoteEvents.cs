/*
 * Defines promote messages: an abstract base carrying only a required Id, and ten subclasses with
 * no members that are told apart solely by type. System.Text.Json writes each subclass's class
 * name as a type discriminator when serializing through the base type, and uses it to pick the
 * subclass when reading.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// The discriminator list must match the subclasses: an unregistered subclass cannot be serialized
/// through a ReEncryptionPromoteEvent reference. Renaming a class changes the string that nameof
/// produces, which stops older messages from deserializing.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(PromoteAccountsEvent), typeDiscriminator: nameof(PromoteAccountsEvent))]
[JsonDerivedType(typeof(PromoteApiKeysEvent), typeDiscriminator: nameof(PromoteApiKeysEvent))]
[JsonDerivedType(typeof(PromoteSmtpEvent), typeDiscriminator: nameof(PromoteSmtpEvent))]
[JsonDerivedType(typeof(PromoteRabbitMQHeadersEvent), typeDiscriminator: nameof(PromoteRabbitMQHeadersEvent))]
[JsonDerivedType(typeof(PromoteSsoEvent), typeDiscriminator: nameof(PromoteSsoEvent))]
[JsonDerivedType(typeof(PromoteLicenseEvent), typeDiscriminator: nameof(PromoteLicenseEvent))]
[JsonDerivedType(typeof(PromoteTokensEvent), typeDiscriminator: nameof(PromoteTokensEvent))]
[JsonDerivedType(typeof(PromoteAccountScanWorkflowSnapshotsEvent), typeDiscriminator: nameof(PromoteAccountScanWorkflowSnapshotsEvent))]
[JsonDerivedType(typeof(PromoteAccountRemediationsEvent), typeDiscriminator: nameof(PromoteAccountRemediationsEvent))]
[JsonDerivedType(typeof(PromoteScanWorkflowSnapshotRemediationsEvent), typeDiscriminator: nameof(PromoteScanWorkflowSnapshotRemediationsEvent))]
public abstract class ReEncryptionPromoteEvent : EventBusInternalMessage
{
    /// <summary>
    /// Unlike the command base, no saga id or key travels with a promote message; Id is required
    /// both in object initializers and when System.Text.Json reads a payload.
    /// </summary>
    public required string Id { get; set; }
}

/// <summary>
/// Subclasses add no members, so an empty body ending in a semicolon is enough.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteAccountsEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteSmtpEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteRabbitMQHeadersEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteSsoEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteLicenseEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteApiKeysEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteTokensEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteAccountScanWorkflowSnapshotsEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteAccountRemediationsEvent : ReEncryptionPromoteEvent;

/// <summary>
/// Last of the ten registered subclasses; another one would need both a class here and a
/// JsonDerivedType line on the base.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class PromoteScanWorkflowSnapshotRemediationsEvent : ReEncryptionPromoteEvent;
