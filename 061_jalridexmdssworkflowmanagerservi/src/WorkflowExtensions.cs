/*
 * Resolves a workflow name clash by appending a time-ordered GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdss.workflowmanager.service;

internal static class WorkflowExtensions
{
    public static void RenameWorkflowIfItExists(this Workflow workflow, IEnumerable<Workflow> existingWorkflows)
    {
        // string.Equals here is ordinal and case-sensitive, so "Daily" and "daily" do not clash.
        var existingWorkflow = existingWorkflows.Any(existingScanPool => string.Equals(workflow.Name, existingScanPool.Name));
        if (existingWorkflow)
        {
            // "Daily" becomes "Daily_" plus a new version 7 GUID; the new name is not checked
            // again against the list.
            workflow.Name = $"{workflow.Name}_{Guid.CreateVersion7()}";
        }
    }
}
