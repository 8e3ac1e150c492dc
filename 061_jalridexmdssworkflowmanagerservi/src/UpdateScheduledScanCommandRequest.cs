/*
 * Names the scheduled scan to update and carries a full schedule DTO, timestamp-only update
 * parameters, or both. The handler rejects a request that carries neither.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    internal sealed class UpdateScheduledScanCommandRequest : IRequest<UpdateScheduledScanCommandResponse>
    {
        public required string ScheduledScanId { get; set; }

        internal ScheduledScanDto? ScheduledScanDto { get; init; }

        public UpdateScheduledScanParameters? UpdateParameters { get; set; }
    }
}
