/*
 * Defines re-encryption command messages: an abstract base carrying a required id, saga id and new
 * key, and ten subclasses with no members, whose type alone tells one command from another. The
 * base's JsonDerivedType attributes let System.Text.Json serialize a subclass through a base-typed
 * reference, writing a type discriminator equal to the class name. When reading, the same
 * discriminator is used to build the right subclass.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// A new subclass needs its own attribute here; without one, serializing it through a
/// ReEncryptionCommandEvent reference throws NotSupportedException. Because discriminators come
/// from nameof, renaming a subclass changes its wire name, and messages already written under the
/// old name no longer deserialize.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(ReEncryptAccountsEvent), typeDiscriminator: nameof(ReEncryptAccountsEvent))]
[JsonDerivedType(typeof(ReEncryptApiKeysEvent), typeDiscriminator: nameof(ReEncryptApiKeysEvent))]
[JsonDerivedType(typeof(ReEncryptSmtpEvent), typeDiscriminator: nameof(ReEncryptSmtpEvent))]
[JsonDerivedType(typeof(ReEncryptRabbitMQHeadersEvent), typeDiscriminator: nameof(ReEncryptRabbitMQHeadersEvent))]
[JsonDerivedType(typeof(ReEncryptSsoEvent), typeDiscriminator: nameof(ReEncryptSsoEvent))]
[JsonDerivedType(typeof(ReEncryptLicenseEvent), typeDiscriminator: nameof(ReEncryptLicenseEvent))]
[JsonDerivedType(typeof(ReEncryptTokensEvent), typeDiscriminator: nameof(ReEncryptTokensEvent))]
[JsonDerivedType(typeof(ReEncryptAccountScanWorkflowSnapshotsEvent), typeDiscriminator: nameof(ReEncryptAccountScanWorkflowSnapshotsEvent))]
[JsonDerivedType(typeof(ReEncryptAccountRemediationsEvent), typeDiscriminator: nameof(ReEncryptAccountRemediationsEvent))]
[JsonDerivedType(typeof(ReEncryptScanWorkflowSnapshotRemediationsEvent), typeDiscriminator: nameof(ReEncryptScanWorkflowSnapshotRemediationsEvent))]
public abstract class ReEncryptionCommandEvent : EventBusInternalMessage
{
    /// <summary>
    /// Id, SagaId and NewKey are required members, so every object initializer must set them, and
    /// System.Text.Json rejects a payload that omits any of them.
    /// </summary>
    public required string Id { get; set; }
    public required string SagaId { get; set; }
    public required string NewKey { get; set; }
}

/// <summary>
/// Declared with a semicolon body, so it adds nothing to the base.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptAccountsEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptSmtpEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptRabbitMQHeadersEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptSsoEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptLicenseEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptApiKeysEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptTokensEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptAccountScanWorkflowSnapshotsEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptAccountRemediationsEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class ReEncryptScanWorkflowSnapshotRemediationsEvent : ReEncryptionCommandEvent;
