/*
 * Carries the account identifier for an account lookup; the required modifier forces callers to
 * set it on creation.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public sealed class GetAccountByIdRequest
{
    public required string AccountId { get; init; }
}
