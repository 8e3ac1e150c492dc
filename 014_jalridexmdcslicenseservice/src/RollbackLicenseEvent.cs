/*
 * Sealed rollback event with no members of its own; the JSON discriminator registered on its base
 * maps serialized data to it.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.license.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RollbackLicenseEvent : ReEncryptionRollbackEvent
{
}
