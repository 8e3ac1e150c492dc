/*
 * Carries the input for creating a real-time process scan: StorageId and WorkflowId must be set at
 * initialization, while name, partition, extra properties and scan config are optional.
 */
using MediatR;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    [Serializable]
    internal sealed class CreateRtpScanCommandRequest
        : LogRequest, IRequest<CreateRtpScanCommandResponse>
    {
        internal required string StorageId { get; init; }
        internal required string WorkflowId { get; init; }
        internal string? Name { get; set; }
        internal string? ScanPartition { get; set; }
        internal string? AdditionalProperties { get; set; }
        internal ScanConfigDto? ScanConfigDto { get; set; }
    }
}
