/*
 * Carries the inputs for starting a scan through the mediator to its handler, which answers with a
 * StartScanCommandResponse.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class StartScanCommandRequest : LogRequest, IRequest<StartScanCommandResponse>
{
    internal required string StorageId { get; init; }
    internal string? Name { get; init; }
    internal string? ScanScheduleId { get; init; }
    internal ScanType ScanType { get; init; }
    internal string? AdditionalProperties { get; init; }
    internal MessagePriority Priority { get; init; }
    /// <summary>
    /// The only property with a setter. Its value is sent to partition validation, stored with the
    /// scan and placed in the discovery event.
    /// </summary>
    internal string? ScanPartition { get; set; }
    internal required string WorkflowId { get; init; }
    internal required ScanConfigDto ScanConfigDto { get; init; }
    internal required string MdssBaseUrl { get; init; }

}
