/*
 * Builds a system-attributed Information log entry recording that a workflow's scanning modules
 * were updated. The message carries the workflow id and a four-item array of "label: status"
 * strings, one per technology.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using EnumerableSelect = System.Linq.Enumerable;

namespace jalridex.mdss.workflowmanager.service;

internal static class WorkflowTechnologiesLog
{
    /// <summary>
    /// The second token is a string array rather than a single string, so how it renders depends on
    /// the log formatter.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(WorkflowTechnologiesLogDto dto) =>
        new()
        {
            Template =
                "Scanning modules for Workflow {WorkflowId} have been updated. New values: {Technologies}.",
            Tokens = [dto.WorkflowId, GetTechnologiesMessage(dto.Technologies)]
        };

    /// <summary>
    /// Display labels put in front of each technology's status.
    /// </summary>
    private static string DlpKey = "Proactive DLP";
    private static string DeepCdrKey = "Deep CDR";
    private static string Metascan = "Metascan";
    private static string Sandbox = "Adaptive Sandbox";

    private static string[] GetTechnologiesMessage(WorkflowSupportedTechnologiesDto technologies)
    {
        var dlp = $"{DlpKey}: {technologies.Dlp.Status}";
        var deepCdr = $"{DeepCdrKey}: {technologies.DeepCdr.Status}";
        var sandbox = $"{Sandbox}: {technologies.SandBox.Status}";
        var metascan = $"{Metascan}: {technologies.Metascan.Status}";
        
        // The returned order puts Metascan before Sandbox, which differs from the order the
        // strings are built in.
        return [dlp, deepCdr, metascan, sandbox];
    }
    
    public static LogMessageDto CreateLog(WorkflowTechnologiesLogDto dto)
    {
        return new LogMessageDto
        {
            UserId = "System",
            UserName = "System",
            Category = CategoryType.Pipelines,
            LogType = LogType.WorkflowTechnologiesUpdated,
            LogAuditLogLevel = AuditLogLevel.Information,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(dto)
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
internal class WorkflowTechnologiesLogDto
{
    internal required string WorkflowId { get; set; }
    internal required WorkflowSupportedTechnologiesDto Technologies { get; set; }
}
