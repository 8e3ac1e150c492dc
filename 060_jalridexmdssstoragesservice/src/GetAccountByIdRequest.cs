/*
 * Wraps one account ID to look up; it is required and fixed after initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class GetAccountByIdRequest
    {
        public required string AccountId { get; init; }
    }
}
