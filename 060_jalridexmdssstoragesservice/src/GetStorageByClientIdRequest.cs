/*
 * Wraps one client ID for a storage lookup; it is required and fixed after initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class GetStorageByClientIdRequest
    {
        public required string ClientId { get; init; }
    }
}
