/*
 * Carries the scheduled scan DTO that the create handler validates and stores; the DTO must be
 * set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class CreateScheduledScanCommandRequest : IRequest<CreateScheduledScanCommandResponse>
{
    internal required ScheduledScanDto ScheduledScanDto { get; init; }
}
