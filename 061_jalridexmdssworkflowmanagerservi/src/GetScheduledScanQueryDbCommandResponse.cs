/*
 * Carries the scheduled scan DTOs found, a single one for a by-ID read.
 */
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScheduledScanQueryDbCommandResponse : mdcs.common.HandlerResponse
{
    public IEnumerable<ScheduledScanDto> ScheduledScans { get; init; }
}
