/*
 * Sealed event that adds no members to ReEncryptionPromoteEvent; only its distinct type sets it
 * apart.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdcs.license.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class PromoteLicenseEvent : ReEncryptionPromoteEvent
{
}
