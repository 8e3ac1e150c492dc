/*
 * Builds an EF Core update for a scan from an UpdateScanDto, chaining one set-property call per
 * field that is present. The two state columns reuse the shared ScanUpdateDefinitions, while the
 * other fields build their calls inline.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal partial class UpdateScanCommandHandler
{
    /// <summary>
    /// One set-property call per field the update carries; absent fields keep their stored value.
    /// </summary>
    private static Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> GetUpdateDefinitions(UpdateScanDto scan)
    {
        // Identity start: when no field is present the result sets nothing, and unlike the
        // remediation handler, nothing reports that case to the caller.
        Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> definition = calls => calls;
        if (scan.DiscoveryState.HasValue) definition = definition.Combine(ScanUpdateDefinitions.DiscoveryState(scan.DiscoveryState.Value));
        if (scan.ScanningState.HasValue) definition = definition.Combine(ScanUpdateDefinitions.ScanningState(scan.ScanningState.Value));
        if (scan.WorkflowId != null) definition = definition.Combine(calls => calls.SetProperty(s => s.WorkflowId, scan.WorkflowId));
        if (scan.StartTime.HasValue) definition = definition.Combine(calls => calls.SetProperty(s => s.StartTime, scan.StartTime.Value));
        if (scan.ScanPartition != null) definition = definition.Combine(calls => calls.SetProperty(s => s.ScanPartition, scan.ScanPartition));
        if (scan.ExecutionId != null) definition = definition.Combine(calls => calls.SetProperty(s => s.ExecutionId, scan.ExecutionId));
        if (scan.Priority.HasValue) definition = definition.Combine(calls => calls.SetProperty(s => s.Priority, scan.Priority.Value));
        if (scan.AdditionalProperties != null) definition = definition.Combine(calls => calls.SetProperty(s => s.AdditionalProperties, scan.AdditionalProperties));
        // The null-conditional reads the real-time config only when ScanConfigDto is given, so a
        // missing config leaves every real-time column untouched.
        var realTime = scan.ScanConfigDto?.RealTimeScanConfig;
        if (realTime != null)
        {
            // IsEnabled and HandlingType are always written together whenever the config is
            // present, even if the caller meant to change only one of them. StartDate is written
            // only when it has a value.
            definition = definition.Combine(calls => calls
                .SetProperty(s => s.RealTimeIsEnabled, realTime.IsEnabled)
                .SetProperty(s => s.RealTimeHandlingType, realTime.HandlingType));
            if (realTime.StartDate.HasValue) definition = definition.Combine(calls => calls.SetProperty(s => s.RealTimeStartDate, realTime.StartDate.Value));
        }

        return definition;
    }
}
