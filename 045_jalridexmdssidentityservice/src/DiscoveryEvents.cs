/*
 * Defines the messages exchanged with the job dispatcher during data re-encryption: the commands
 * it sends and the acknowledgement returned to it. Three abstract bases cover the re-encrypt,
 * promote and rollback commands. Each base has one concrete subclass per data set: API keys,
 * tokens and single sign-on. JsonDerivedType attributes on each base let System.Text.Json write a
 * type discriminator and rebuild the right subclass when a message is read through the base type.
 * Re-encrypt commands carry a saga id and a new key, while promote and rollback commands carry
 * only an id.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

#region To Job Dispatcher

/// <summary>
/// PlatformConsumer names the Job Dispatcher as the consumer of this acknowledgement.
/// </summary>
[PlatformConsumer("Job Dispatcher", [ "DataReEncryptionAcknowledgedEvent to Job Dispatcher" ])]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class DataReEncryptionAcknowledgedEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
    /// <summary>
    /// SagaId and NewKey mirror the fields of ReEncryptionCommandEvent, and IsSuccess reports the
    /// outcome as a required flag.
    /// </summary>
    public required string SagaId { get; set; }
    public required string ServiceName { get; set; }
    public required bool IsSuccess { get; set; }
    public required string NewKey { get; set; }
    /// <summary>
    /// Nullable, so a successful reply can leave it unset.
    /// </summary>
    public string? ErrorMessage { get; set; }
}
#endregion

#region Dispatcher commands

/// <summary>
/// Each discriminator string is written into the serialized JSON and used to choose the subclass
/// when the message is read back through the base type. Keep the strings unique and unchanged, and
/// give any new subclass its own entry so it can round-trip through the base.
/// </summary>
[JsonDerivedType(typeof(ReEncryptApiKeysEvent), typeDiscriminator: "ReEncryptApiKeysEvent")]
[JsonDerivedType(typeof(ReEncryptTokensEvent), typeDiscriminator: "ReEncryptTokensEvent")]
[JsonDerivedType(typeof(ReEncryptSsoEvent), typeDiscriminator: "ReEncryptSsoEvent")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public abstract class ReEncryptionCommandEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
    public required string SagaId { get; set; }
    public required string NewKey { get; set; }
}

/// <summary>
/// These subclasses add no members. The type itself names the data set to process, and the
/// discriminator carries that choice over the wire.
/// </summary>
[Serializable] [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReEncryptApiKeysEvent : ReEncryptionCommandEvent { }

[Serializable] [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReEncryptTokensEvent : ReEncryptionCommandEvent { }

[Serializable] [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReEncryptSsoEvent : ReEncryptionCommandEvent { }
#endregion

#region Dispatcher commands (promote)

/// <summary>
/// Uses the same discriminator scheme as the re-encrypt commands, with its own strings so each
/// family stays distinct.
/// </summary>
[JsonDerivedType(typeof(PromoteApiKeysEvent), typeDiscriminator: "PromoteApiKeysEvent")]
[JsonDerivedType(typeof(PromoteTokensEvent), typeDiscriminator: "PromoteTokensEvent")]
[JsonDerivedType(typeof(PromoteSsoEvent), typeDiscriminator: "PromoteSsoEvent")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public abstract class ReEncryptionPromoteEvent : EventBusInternalMessage
{
    /// <summary>
    /// Carries only an Id, with no key or saga id, unlike the re-encrypt commands.
    /// </summary>
    public required string Id { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class PromoteApiKeysEvent : ReEncryptionPromoteEvent { }

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class PromoteTokensEvent : ReEncryptionPromoteEvent { }

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class PromoteSsoEvent : ReEncryptionPromoteEvent { }
#endregion

#region Dispatcher commands (rollback)

/// <summary>
/// Follows the same discriminator scheme, with one registered subclass per data set.
/// </summary>
[JsonDerivedType(typeof(RollbackApiKeysEvent), typeDiscriminator: "RollbackApiKeysEvent")]
[JsonDerivedType(typeof(RollbackTokensEvent), typeDiscriminator: "RollbackTokensEvent")]
[JsonDerivedType(typeof(RollbackSsoEvent), typeDiscriminator: "RollbackSsoEvent")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public abstract class ReEncryptionRollbackEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RollbackApiKeysEvent : ReEncryptionRollbackEvent { }

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RollbackTokensEvent : ReEncryptionRollbackEvent { }

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RollbackSsoEvent : ReEncryptionRollbackEvent { }
#endregion
