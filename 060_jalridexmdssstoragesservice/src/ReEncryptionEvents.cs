/*
 * Declares the concrete subtype of the re-encryption command base, plus two abstract message
 * bases, promote and rollback, each with a required Id. Each base has one sealed subtype,
 * registered through JsonDerivedType so that polymorphic serialization preserves the concrete
 * type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Adds no members; only its type, recorded as the discriminator registered on
/// ReEncryptionCommandEvent, sets it apart.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReEncryptAccountsEvent : ReEncryptionCommandEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(PromoteAccountsEvent), nameof(PromoteAccountsEvent))]
public abstract class ReEncryptionPromoteEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class PromoteAccountsEvent : ReEncryptionPromoteEvent;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(RollbackAccountsEvent), nameof(RollbackAccountsEvent))]
public abstract class ReEncryptionRollbackEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RollbackAccountsEvent : ReEncryptionRollbackEvent;
