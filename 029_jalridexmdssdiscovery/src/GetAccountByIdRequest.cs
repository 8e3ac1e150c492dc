/*
 * Request naming an account by ID; AccountId is required and set once.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.discovery;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class GetAccountByIdRequest
{
    public required string AccountId { get; init; }
}
