/*
 * Request carrying one required account id, which can be set only during object initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class GetAccountByIdRequest
{
    public required string AccountId { get; init; }
}
