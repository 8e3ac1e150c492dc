/*
 * MediatR request to check one partition of a storage against the storage's existing partitions
 * under a given protocol. The partition itself is optional, while the existing list must be
 * supplied.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class ValidateStoragePartitionCommandRequest : IRequest<ValidateStoragePartitionCommandResponse>
    {
        public required string StorageId { get; set; }
        public string? StoragePartition { get; set; }
        public required IList<string> ExistingStoragePartitions { get; init; }
        public required ProtocolType ProtocolType { get; set; }
    }
}
