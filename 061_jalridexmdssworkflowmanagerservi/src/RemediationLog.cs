/*
 * Builds audit log messages that describe a remediation being added, updated or deleted. CreateLog
 * fixes the category, maps the action to a log type and stamps UTC time. GetTemplateAndTokens then
 * picks the message shape: disabled remediations get a fixed wording, and otherwise the handling
 * type decides, with Move and Copy adding destination storage and None reading a type-specific
 * JSON config. Each template splices the workflow's own log template into placeholder text, and
 * the token array is assembled in placeholder order so each token fills the right slot. Unknown
 * remediation types and actions throw ArgumentOutOfRangeException.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal static class RemediationLog
{
  private const string BaseTemplate = "Remediation of type {Type} with {HandlingType} action for ";
  /// <summary>
  /// Display names used for the {Type} token. A remediation type missing from this map makes
  /// GetRemediationType throw, so every type that reaches logging needs an entry here.
  /// </summary>
  private static readonly Dictionary<RemediationType, string> RemediationTypeDisplayNames = new()
  {
      {RemediationType.Tag, "File Tagging"},
      {RemediationType.AllowedSanitizedFileRemediation, "Allowed Sanitized File Remediation"},
      {RemediationType.Allowed, "Allowed File Remediation"},
      {RemediationType.CleanupEmptyFolders, "Delete Empty Folders Remediation"},
      {RemediationType.DeepCdr, "Deep CDR"},
      {RemediationType.Blocked, "Blocked File Remediation"},
      {RemediationType.BlockedSanitized, "Blocked Sanitized File Remediation"},
      {RemediationType.ScanAllVersions, "Scan File Versions Remediation"},
      {RemediationType.ScanAllContentTypes, "Discovered File Remediation"}
  };

  internal enum RemediationLogAction
  {
    Add,
    Update,
    Delete
  }

  /// <summary>
  /// The remediation's type and handling decide the text; the action decides both the LogType and
  /// the {Action} word.
  /// </summary>
  public static LogMessageDto CreateLog(RemediationDto remediationDto, WorkflowLogDto workflowLogDto, RemediationLogAction action, AuditLogLevel level, UserInfo user)
  {
    return new LogMessageDto
    {
      Category = CategoryType.Remediation,
      LogType = GetLogTypeBasedOnAction(action),
      UserId = user.UserId,
      UserName = user.UserName,
      LogAuditLogLevel = level,
      TimeStamp = DateTime.UtcNow,
      LogTemplate = GetTemplateAndTokens(remediationDto, workflowLogDto, action, user)
    };
  }

  private static LogTemplate GetTemplateAndTokens(
    RemediationDto remediation,
    WorkflowLogDto workflowLogDto,
    RemediationLogAction action,
    UserInfo user)
  {
    // Resolved before the enabled check, so an unknown type throws even for a disabled
    // remediation.
    string remediationType = GetRemediationType(remediation.Type);
    string userName = user.UserName;

    // Being disabled takes priority over handling type and action, so the message is the same
    // whether the change was an add, an update or a delete.
    if (!remediation.IsEnabled)
    {
      return new LogTemplate
      {
        Template = "Remediation of type {Type} was disabled for " + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + " by {UserName}.",
        Tokens = [remediationType, .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects, userName]
      };
    }

    switch (remediation.HandlingType)
    {
        case RemediationHandlingType.Move:
        case RemediationHandlingType.Copy:
            return BuildMoveCopyTemplate(remediation, workflowLogDto, action, user);

        // Example: an Allowed remediation with Keep handling and the Update action gives the
        // tokens "Allowed File Remediation", "Keep", the workflow's data objects, "updated" and
        // the user name. These match {Type}, {HandlingType}, the workflow placeholders, {Action}
        // and {UserName} in that order.
        case RemediationHandlingType.Keep:
            return new LogTemplate
            {
                Template = BaseTemplate + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + "was {Action} by {UserName}.",
                Tokens = [remediationType, remediation.HandlingType.ToString(), .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects, GetActionTextPastTense(action), userName]
            };

        case RemediationHandlingType.Delete:
            return new LogTemplate
            {
                Template = BaseTemplate + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + "was {Action} by {UserName}.",
                Tokens = [remediationType, remediation.HandlingType.ToString(),
                          .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects, GetActionTextPastTense(action), userName]
            };

        case RemediationHandlingType.None:
            return BuildNotApplicableTemplate(remediation, workflowLogDto, action, user);

        // Handling types not listed above get an "Unable to use" message with no action or user
        // tokens.
        default:
            return new LogTemplate
            {
                Template = "Unable to use remediation of {Type} for " + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template,
                Tokens = [remediationType, .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects]
            };
    }
  }

  private static LogTemplate BuildMoveCopyTemplate(
    RemediationDto remediation,
    WorkflowLogDto workflowLogDto,
    RemediationLogAction action,
    UserInfo user)
  {
      var remediationType = GetRemediationType(remediation.Type);
      var handlingType = remediation.HandlingType.ToString();
      var userName = user.UserName;

      // A configuration that deserializes to null gives the same "Unable to use" message as an
      // unknown handling type.
      var config = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration);

      if (config is null)
      {
          return new LogTemplate
          {
              Template = "Unable to use remediation of {Type} for " + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template,
              Tokens = [remediationType, .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects]
          };
      }

      var (storageTemplate, storageTokens) =
          GetStorageInfoTemplate(new StorageDto(config.DestinationStorageInformation));

      // KeepFolderStructure changes only the wording and not the tokens, so both branches share
      // one token list.
      var template = config.KeepFolderStructure
          ? BaseTemplate + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + " to " + storageTemplate + " with keep folder structure was {Action} by {UserName}."
          : BaseTemplate + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + " to " + storageTemplate + " was {Action} by {UserName}.";

      // The order must follow the template: type, handling type, workflow tokens, storage tokens,
      // then action and user name.
      var tokens = new List<object> { remediationType, handlingType }
          .Concat(WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects)
          .Concat(storageTokens)
          .Concat([GetActionTextPastTense(action), userName])
          .ToArray();

      return new LogTemplate
      {
          Template = template,
          Tokens = tokens
      };
  }

  private static LogTemplate BuildNotApplicableTemplate(
      RemediationDto remediation,
      WorkflowLogDto workflowLogDto,
      RemediationLogAction action,
      UserInfo user)
  {
      // Only CleanupEmptyFolders has its own config type and adds a {Depth} token. DeepCdr and
      // every other type share the default branch, where the config is read as
      // DeepCdrRemediationConfigDto but not used in the text.
      switch (remediation.Type)
      {
          case RemediationType.DeepCdr:
          default:
              return BuildGenericTemplate<DeepCdrRemediationConfigDto>(remediation, user,
                  (_, type, userName) => new LogTemplate
                  {
                      Template = "Remediation of type {Type} for " + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + " was {Action} by {UserName}.",
                      Tokens = [type, .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects, GetActionTextPastTense(action), userName]
                  });

            case RemediationType.CleanupEmptyFolders:
                return BuildGenericTemplate<DeleteEmptyFoldersConfigDto>(remediation, user,
                    (config, type, userName) => new LogTemplate
                    {
                        Template = "Remediation of type {Type} for " + WorkflowLog.GetWorkflowLogInfo(workflowLogDto).Template + " with folder depth: {Depth} was {Action} by {UserName}.",
                        Tokens = [type, .. WorkflowLog.GetWorkflowLogInfo(workflowLogDto).DataObjects, config.Depth, GetActionTextPastTense(action), userName],
                    });
        }
  }

  private static LogTemplate BuildGenericTemplate<TConfig>(
      RemediationDto remediation,
      UserInfo user,
      Func<TConfig, string, string, LogTemplate> templateBuilder)
  {
      // If deserialization yields null, the builder is skipped and the fallback message names the
      // workflow id instead of the workflow log info.
      var config = JsonParser<TConfig>.Deserialize(remediation.Configuration);
      var type = GetRemediationType(remediation.Type);
      var workflowId = remediation.WorkflowId;
      var userName = user.UserName;

      return config is not null
          ? templateBuilder(config, type, userName)
          : new LogTemplate
          {
              Template = "Unable to use remediation of {Type} for workflow {WorkflowId}.",
              Tokens = [type, workflowId]
          };
  }

  /// <summary>
  /// A null storage yields an empty template and no tokens, which keeps the placeholders and tokens
  /// in step.
  /// </summary>
  private static (string Template, object[] Tokens) GetStorageInfoTemplate(StorageDto? storage)
  {
      var template = string.Empty;
      object[] tokens = [];

      if (storage is not null)
      {
          template += " Storage " + storage.GetDtoLogInfo().Template;
          tokens = storage.GetDtoLogInfo().DataObjects;
      }

      return (template, tokens);
  }

  /// <summary>
  /// Fills the {Action} token; any enum value outside the three actions throws.
  /// </summary>
  private static string GetActionTextPastTense(RemediationLogAction action) => action switch
  {
      RemediationLogAction.Add => "added",
      RemediationLogAction.Update => "updated",
      RemediationLogAction.Delete => "deleted",
      _ => throw new ArgumentOutOfRangeException(nameof(action))
  };

  private static string GetRemediationType(RemediationType action)
  {
      if (RemediationTypeDisplayNames.TryGetValue(action, out var displayName))
      {
          return displayName;
      }

      throw new ArgumentOutOfRangeException(nameof(action), action, "Unknown remediation type");
  }

  private static LogType GetLogTypeBasedOnAction(RemediationLogAction action)
  {
    return action switch
    {
      RemediationLogAction.Add => LogType.RemediationAdd,
      RemediationLogAction.Update => LogType.RemediationUpdate,
      RemediationLogAction.Delete => LogType.RemediationDelete,
      _ => throw new ArgumentOutOfRangeException(nameof(action))
    };
  }
}
