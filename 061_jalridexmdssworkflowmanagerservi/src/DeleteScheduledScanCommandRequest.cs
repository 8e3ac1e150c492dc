/*
 * Lists the scheduled scan IDs to delete; it defaults to an empty sequence rather than null.
 */
using System.Collections.Generic;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class DeleteScheduledScanCommandRequest : IRequest<DeleteScheduledScanCommandResponse>
{
    public IEnumerable<string> ScheduledScanIds { get; set; } = [];
}
