/*
 * Wraps one group ID to look up; it is required and fixed after initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class GetGroupByIdRequest
    {
        public required string GroupId { get; init; }
    }
}
