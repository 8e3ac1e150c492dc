/*
 * Abstract base for re-encryption commands carrying a required id, saga id and new key. The
 * JsonDerivedType attribute lets System.Text.Json write a ReEncryptAccountsEvent with a type
 * discriminator and read it back as that subtype.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(ReEncryptAccountsEvent), nameof(ReEncryptAccountsEvent))]
public abstract class ReEncryptionCommandEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
    public required string SagaId { get; set; }
    public required string NewKey { get; set; }
}
