/*
 * Builds a log template for a workflow from its comma-joined rules, adding user agent and ID when
 * the user agent is not blank. Example: rules a and b with no user agent give "(rules: {rules};)"
 * with the value "a,b".
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning;

public static class WorkflowDtoExtensions
{
    public static TemplateLog GetLogInfo(this WorkflowDto workflowDto)
    {
        return string.IsNullOrWhiteSpace(workflowDto.UserAgent)
            ? new TemplateLog("(rules: {rules};)", string.Join(',', workflowDto.Rules))
            : new TemplateLog("(rules: {rules}; {agent}; ID: {workflowId})", string.Join(',', workflowDto.Rules), workflowDto.UserAgent,
                workflowDto.Id);
    }
}
