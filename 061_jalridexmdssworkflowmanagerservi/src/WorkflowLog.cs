/*
 * Builds audit log entries for workflow add, update, delete, set-default and import actions.
 * CreateLog sets the log type and an audit level of Success or Attempt, then GetTemplateAndDetails
 * builds the message. A successful entry opens with the workflow's Id/Name fragment from
 * GetWorkflowLogInfo; a failed one names the workflow by Name and includes the response message.
 * File definition details from GetFileDefinitionInfoTemplate are appended to both shapes, except
 * for Delete. Tokens are always added in the order their placeholders appear.
 */
using System;
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal static class WorkflowLog
{
    public static LogMessageDto CreateLog(WorkflowLogDto workflow, WorkflowLogAction action,
        HandlerResponse response, UserInfo userInfo)
    {
        var userId = userInfo.UserId;
        var userName = userInfo.UserName;
        var logMessageDto = new LogMessageDto
        {
            Category = CategoryType.Workflows,
            LogType = GetLogTypeBasedOnAction(action),
            UserId = userId,
            UserName = userName,
            LogAuditLogLevel = response.Result == HandlerResponse.ResultType.Success
                ? AuditLogLevel.Success
                : AuditLogLevel.Attempt,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(workflow, action, userName, response)
        };

        return logMessageDto;
    }

    private static LogTemplate GetTemplateAndDetails(WorkflowLogDto workflow, WorkflowLogAction action,
        string userName, HandlerResponse response)
    {
        // A null file definition yields an empty message and no tokens.
        var (fileDefinitionMessage, fileDefinitionTokens) = GetFileDefinitionInfoTemplate(workflow.FileDefinition);
        
        // Delete leaves out the file definition on both the success and failure paths.
        var includeFileDefinitionInfo = action != WorkflowLogAction.Delete;
        var fileDefinitionInfoMessageToUse = includeFileDefinitionInfo ? fileDefinitionMessage : string.Empty;
        var fileDefinitionTokensToUse =
            includeFileDefinitionInfo ? fileDefinitionTokens : [];

        var workflowLogTemplate = new LogTemplate();

        if (response.Result == HandlerResponse.ResultType.Success)
        {
            workflowLogTemplate.Template =
                $"{workflow.GetWorkflowLogInfo().Template} was {{Action}} by {{UserName}}.{fileDefinitionInfoMessageToUse}";

            var workflowTokens = new List<object>();
            // GetWorkflowLogInfo is called again here, on the same workflow as the template line,
            // so its tokens match the placeholders written there.
            workflowTokens.AddRange(workflow.GetWorkflowLogInfo().DataObjects);
            workflowTokens.Add(GetActionTextPastTense(action));
            workflowTokens.Add(userName);
            workflowTokens.AddRange(fileDefinitionTokensToUse);

            workflowLogTemplate.Tokens = workflowTokens.ToArray();
        }
        else
        {
            workflowLogTemplate.Template =
                $"Unable to {{Action}} Workflow {{Workflow}}. Response message: {{ErrorMessage}}. Action performed by {{UserName}}.{fileDefinitionInfoMessageToUse}";

            var errorTokens = new List<object>
                { GetActionTextPresentTense(action), workflow.Name, response.ResponseMessage ?? "", userName };
            errorTokens.AddRange(fileDefinitionTokensToUse);

            workflowLogTemplate.Tokens = errorTokens.ToArray();
        }

        return workflowLogTemplate;
    }

    /// <summary>
    /// Returns the blocking strategy name as the mode token. Configurable adds two boolean tokens
    /// and a closing period, giving three tokens. Any other strategy gives one token and no
    /// trailing period. For Configurable, ConfigurableBlockingStrategy is dereferenced, so it must
    /// be non-null.
    /// </summary>
    private static (string infoMessage, object[] dataObjects) GetFileDefinitionInfoTemplate(
        FileDefinitionDto fileDefinition)
    {
        if (fileDefinition == null)
        {
            return (string.Empty, []);
        }

        var baseTemplate = fileDefinition.BlockingStrategy.ToString();
        var templateMessage = " File Definition: mode - {FileDefinitionMode}";

        if (fileDefinition.BlockingStrategy == FileBlockingStrategy.Configurable)
        {
            List<object> baseToken = [baseTemplate];

            templateMessage += ", treat sensitive data as blocked - {TreatSensitive}";
            baseToken.Add(fileDefinition.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked);

            templateMessage += ", treat vulnerabilities as blocked - {TreatVulnerabilities}";
            baseToken.Add(fileDefinition.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked);

            templateMessage += ".";
            return (templateMessage, baseToken.ToArray());
        }

        return (templateMessage, [baseTemplate]);
    }

    /// <summary>
    /// SetDefault reads the same in both tenses: "set as default".
    /// </summary>
    private static string GetActionTextPastTense(WorkflowLogAction action)
    {
        return action switch
        {
            WorkflowLogAction.Add => "added",
            WorkflowLogAction.Update => "updated",
            WorkflowLogAction.Delete => "deleted",
            WorkflowLogAction.SetDefault => "set as default",
            WorkflowLogAction.Import => "imported",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetActionTextPresentTense(WorkflowLogAction action)
    {
        return action switch
        {
            WorkflowLogAction.Add => "add",
            WorkflowLogAction.Update => "update",
            WorkflowLogAction.Delete => "delete",
            WorkflowLogAction.SetDefault => "set as default",
            WorkflowLogAction.Import => "import",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static LogType GetLogTypeBasedOnAction(WorkflowLogAction action)
    {
        return action switch
        {
            WorkflowLogAction.Add => LogType.WorkflowAdded,
            WorkflowLogAction.Update => LogType.WorkflowUpdated,
            WorkflowLogAction.Delete => LogType.WorkflowDeleted,
            WorkflowLogAction.SetDefault => LogType.WorkflowSetAsDefault,
            WorkflowLogAction.Import => LogType.WorkflowImported,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    /// <summary>
    /// Extension used for the success template. A blank or null Id gives "Workflow (Name: ...) "
    /// with one token; otherwise both Id and Name are shown, giving two tokens.
    /// </summary>
    public static TemplateLog GetWorkflowLogInfo(this WorkflowLogDto workflow)
    {
        if (string.IsNullOrWhiteSpace(workflow.Id))
        {
            return new TemplateLog("Workflow (Name: {WorkflowName}) ", [workflow.Name]);
        }

        return new TemplateLog("Workflow (Id: {WorkflowId}; Name: {WorkflowName}) ", [workflow.Id, workflow.Name]);
    }
}

/// <summary>
/// Name is required at construction; FileDefinition can only be set during initialisation.
/// </summary>
[Serializable]
internal class WorkflowLogDto
{
    internal string Id { get; set; }
    internal required string Name { get; set; }
    internal FileDefinitionDto FileDefinition { get; init; }
}
