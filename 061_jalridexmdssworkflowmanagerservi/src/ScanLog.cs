/*
 * Builds audit log entries for scan add, update, delete and import operations. CreateLog chooses
 * the log type from the action and the audit level from the handler result, then asks
 * GetTemplateAndDetails for the message. On success the sentence names the scan, its type, a
 * past-tense action and the user, followed by optional workflow details (Add and Update only) and
 * storage details (Add, Update and Import). On failure a fixed sentence reports the present-tense
 * action and the response message, with no workflow or storage details. The action text and log
 * type helpers throw for any action outside the four handled ones.
 */
using System;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using System.Collections.Generic;
using System.Linq;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service
{
    internal static class ScanLog
    {
        /// <summary>
        /// Workflow and storage details are computed before the result check, but only the success
        /// branch uses them.
        /// </summary>
        private static LogTemplate GetTemplateAndDetails(Scan scan, ScanLogAction action, string userName, HandlerResponse response, WorkflowDto workflow, StorageDto storage)
        {
            var (workflowInfoMessage, workflowDataObjects) = GetWorkflowInfoTemplate(action, workflow);
            // When the message is blank its tokens are dropped, which keeps the token count in
            // step with the placeholders.
            var workflowTokens = string.IsNullOrWhiteSpace(workflowInfoMessage) ? Enumerable.Empty<object>() : workflowDataObjects;

            var (storageInfoMessage, storageDataObjects) = GetStorageInfoTemplate(action, storage);
            var storageTokens = string.IsNullOrWhiteSpace(storageInfoMessage) ? Enumerable.Empty<object>() : storageDataObjects;

            var scanLogTemplate = new LogTemplate();

            if (response.Result == HandlerResponse.ResultType.Success)
            {
                // Both detail messages start with a space. With neither present, the template ends
                // in ". " after the user.
                scanLogTemplate.Template = $"Scan {{Scan}}, type: {{Type}} was {{Action}} by {{User}}. {workflowInfoMessage}{storageInfoMessage}";
                // Token order follows the placeholders: scan, type, action, user, then workflow
                // tokens, then storage tokens.
                var scanTokenList = new List<object>
                {
                    scan.GetScanName(),
                    scan.ScanType.ToString(),
                    GetActionTextPastTense(action),
                    userName
                };

                scanTokenList.AddRange(workflowTokens);
                scanTokenList.AddRange(storageTokens);

                scanLogTemplate.Tokens = scanTokenList.ToArray();
            }
            else
            {
                // Failure tokens are user, action, scan and message. A null response message
                // becomes an empty string.
                scanLogTemplate.Template = $"User {{User}} was unable to {{Action}} scan {{Scan}}. Response message: {{ResponseMessage}}.";
                scanLogTemplate.Tokens = new object[]
                {
                    userName,
                    GetActionTextPresentTense(action),
                    scan.GetScanName(),
                    response.ResponseMessage ?? "",
                };
            }

            return scanLogTemplate;
        }

        /// <summary>
        /// Only Add and Update with a non-null workflow produce details; Delete and Import get an
        /// empty message and no tokens.
        /// </summary>
        private static (string infoMessage, object[] dataObjects) GetWorkflowInfoTemplate(ScanLogAction action, WorkflowDto workflow)
        {
            var workflowInfoMessage = string.Empty;
            var workflowDataObjects = Array.Empty<object>();
            if ((action == ScanLogAction.Add || action == ScanLogAction.Update) && workflow != null)
            {
                // Five placeholders here line up with the five data objects below, in the same
                // order.
                workflowInfoMessage += " Workflow: name - {WorkflowName}, user agent - {UserAgent}, workflow rule - {WorkflowRule}. Scan pool: name - {ScanPoolName}, scan instances - {ScanInstances}.";

                workflowDataObjects =
                [
                    workflow.Name,
                    workflow.UserAgent ?? "",
                    workflow.Rules == null ? "" : string.Join(",", workflow.Rules),
                    workflow.ScanPool?.Name ?? "",
                    string.Join(",", workflow.ScanPool?.ScanInstances?.Select(e => e.Url) ?? [])
                ];
            }

            return (workflowInfoMessage, workflowDataObjects);
        }

        /// <summary>
        /// Unlike the workflow details, Import also carries storage details here.
        /// </summary>
        private static (string infoMessage, object[] dataObjects) GetStorageInfoTemplate(ScanLogAction action, StorageDto storage)
        {
            var storageInfoMessage = string.Empty;
            var storageDataObjects = Array.Empty<object>();
            if ((action == ScanLogAction.Add || action == ScanLogAction.Update || action == ScanLogAction.Import) &&
                storage != null)
            {
                // Prefixes the storage's own template with " Storage" and takes its data objects
                // to match.
                storageInfoMessage += $" Storage {storage.GetDtoLogInfo().Template}";
                storageDataObjects = storage.GetDtoLogInfo().DataObjects;
            }

            return (storageInfoMessage, storageDataObjects);
        }

        public static LogMessageDto CreateLog(Scan scan,
                                              ScanLogAction action,
                                              HandlerResponse response, 
                                              UserInfo userInfo, 
                                              WorkflowDto workflow, 
                                              StorageDto storage)
        {
            var userId = userInfo.UserId;
            var userName = userInfo.UserName;
            var logMessageDto = new LogMessageDto
            {
                Category = CategoryType.Scanning,
                LogType = GetLogTypeBasedOnAction(action),
                UserId = userId,
                UserName = userName,
                LogAuditLogLevel = response.Result == HandlerResponse.ResultType.Success ? AuditLogLevel.Success : AuditLogLevel.Attempt,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = GetTemplateAndDetails(scan, action, userName, response, workflow, storage)
            };

            return logMessageDto;
        }

        /// <summary>
        /// Delete reaches this only on the success branch, producing "deleted".
        /// </summary>
        private static string GetActionTextPastTense(ScanLogAction action)
        {
            return action switch
            {
                ScanLogAction.Add => "added",
                ScanLogAction.Update => "updated",
                ScanLogAction.Delete => "deleted",
                ScanLogAction.Import => "imported",
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }

        private static string GetActionTextPresentTense(ScanLogAction action)
        {
            return action switch
            {
                ScanLogAction.Add => "add",
                ScanLogAction.Update => "update",
                ScanLogAction.Delete => "delete",
                ScanLogAction.Import => "import",
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }

        /// <summary>
        /// Maps each of the four actions to its own log type and throws for anything else.
        /// </summary>
        private static LogType GetLogTypeBasedOnAction(ScanLogAction action)
        {
            return action switch
            {
                ScanLogAction.Add => LogType.ScanAdded,
                ScanLogAction.Update => LogType.ScanUpdated,
                ScanLogAction.Delete => LogType.ScanDeleted,
                ScanLogAction.Import => LogType.ScanImported,
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }
    }
}
