/*
 * Builds audit log messages for post-scan remediation actions applied to stored objects. The input
 * is either a configured remediation record or an object action, and an object action is first
 * reduced to a remediation type plus a handling type. That pair selects a log type and, by audit
 * level, a success sentence, a failure sentence or an empty template. Success sentences start with
 * a shared fragment naming the action, file, source storage and scan, then add what happened to
 * the file, sometimes naming a destination parsed from JSON remediation metadata. Tokens are laid
 * out in the same order as the placeholders their text fragments contribute.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Holds no state; each result comes from the arguments alone, apart from the UTC timestamp read
/// when a message is created.
/// </summary>
internal static class ObjectRemediationLog
{
    /// <summary>
    /// Message text used by the mapping switches when an enum value has no arm; the parameter name
    /// is passed separately via nameof.
    /// </summary>
    private const string ArgumentExceptionMessage = "Argument out of range.";

    /// <summary>
    /// Builds the message from a configured remediation. Object initializer assignments run in
    /// order, so GetLogType runs before the template is built, and an unsupported type such as
    /// NoPostAction or MetaAv throws there before any template work. The user fields are fixed to
    /// "System", and the timestamp is taken at call time in UTC rather than from the scan.
    /// </summary>
    public static LogMessageDto CreateLog(FileBaseDto file, NewStorage storage, ScanDto scan , RemediationDto remediation, AuditLogLevel logLevel, string remediationMetadata)
    {
        return new LogMessageDto
        {
            Category = CategoryType.PostActions,
            LogType = GetLogType(remediation),
            UserId = "System",
            UserName = "System",
            LogAuditLogLevel = logLevel,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(file, storage, scan, remediation, remediationMetadata, logLevel)
        };
    }
    
    /// <summary>
    /// Works like the other overload, but for an object action. The action is converted to a
    /// synthetic RemediationDto twice, once for the log type and once for the template; the
    /// conversion reads only the action type, so both copies agree. Example:
    /// CdrManualQuarantineCopy becomes Manual with Copy handling, which gives
    /// SanitizedFileRemediationCopy and a "sanitized file was copied" sentence. An action type with
    /// no mapping throws ArgumentException from the conversion.
    /// </summary>
    public static LogMessageDto CreateLog(FileBaseDto file, NewStorage storage, ScanDto scan , ObjectRemediationActionDto objectRemediationAction, AuditLogLevel logLevel, string remediationMetadata)
    {
        return new LogMessageDto
        {
            Category = CategoryType.PostActions,
            LogType = GetLogType(GetBaseRemediationDto(objectRemediationAction)),
            UserId = "System",
            UserName = "System",
            LogAuditLogLevel = logLevel,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(file, storage, scan, GetBaseRemediationDto(objectRemediationAction), remediationMetadata, logLevel)
        };
    }

    /// <summary>
    /// Produces a placeholder remediation whose only meaningful fields are Type and HandlingType,
    /// both derived from the action. Identifiers and configuration are empty and it is disabled;
    /// the rest of this class reads only Type and HandlingType from it.
    /// </summary>
    private static RemediationDto GetBaseRemediationDto(ObjectRemediationActionDto remediation)
    {
        return new RemediationDto()
        {
            Id = string.Empty,
            WorkflowId = string.Empty,
            IsEnabled = false,
            Configuration = string.Empty,
            HandlingType = GetHandlingTypeFromAction(remediation.ObjectActionType),
            Type = GetRemediationTypeFromAction(remediation.ObjectActionType)
        };
    }

    /// <summary>
    /// Chooses the log type first by remediation type, then by handling type for the four
    /// file-handling families. Tagging and FileVersion ignore the handling type, which matters
    /// because object actions map them to None, a value the handling helpers reject. DeepCdr and
    /// Manual share the sanitized log types. NoPostAction, MetaAv and any unlisted type throw
    /// ArgumentException.
    /// </summary>
    private static LogType GetLogType(RemediationDto remediation)
    {
        return remediation.Type switch
        {
            RemediationType.Tagging => LogType.FileRemediationsTagsApplied,
            RemediationType.Blocked => GetBlockedLogType(remediation.HandlingType),
            RemediationType.Allowed => GetAllowedLogType(remediation.HandlingType),
            RemediationType.DeepCdr => GetSanitizedLogType(remediation.HandlingType),
            RemediationType.Manual => GetSanitizedLogType(remediation.HandlingType),
            RemediationType.Discovered => GetDiscoveredLogType(remediation.HandlingType),
            RemediationType.NoPostAction => throw new ArgumentException(nameof(remediation.Type)),
            RemediationType.MetaAv => throw new ArgumentException(nameof(remediation.Type)),
            RemediationType.FileVersion => LogType.ScanFileVersionsPerformed,
            _ => throw new ArgumentException(nameof(remediation.Type))
        };
    }

    /// <summary>
    /// Maps each object action to how the file was handled: quarantine and move variants become
    /// Move, copy variants Copy, delete variants Delete, acknowledge variants AcknowledgeOnly, and
    /// Tag and ScanFileVersion become None. Any other action throws ArgumentException naming
    /// actionType. The object-action overload calls this together with
    /// GetRemediationTypeFromAction, so an action missing from either switch throws.
    /// </summary>
    private static RemediationHandlingType GetHandlingTypeFromAction(ObjectActionType actionType)
    {
        return actionType switch
        {
            ObjectActionType.AllowedQuarantine => RemediationHandlingType.Move,
            ObjectActionType.Quarantine => RemediationHandlingType.Move,
            ObjectActionType.CdrQuarantine => RemediationHandlingType.Move,
            ObjectActionType.CdrManualQuarantine => RemediationHandlingType.Move,
            ObjectActionType.AllowedCopy => RemediationHandlingType.Copy,
            ObjectActionType.BlockedCopied => RemediationHandlingType.Copy,
            ObjectActionType.CdrCopy => RemediationHandlingType.Copy,
            ObjectActionType.CdrManualQuarantineCopy => RemediationHandlingType.Copy,
            ObjectActionType.AllowedDelete => RemediationHandlingType.Delete,
            ObjectActionType.Delete => RemediationHandlingType.Delete,
            ObjectActionType.CdrDelete => RemediationHandlingType.Delete,
            ObjectActionType.CdrManualDelete => RemediationHandlingType.Delete,
            ObjectActionType.AllowedAcknowledge => RemediationHandlingType.AcknowledgeOnly,
            ObjectActionType.Acknowledge => RemediationHandlingType.AcknowledgeOnly,
            ObjectActionType.CdrAcknowledge => RemediationHandlingType.AcknowledgeOnly,
            ObjectActionType.CdrManualAcknowledge => RemediationHandlingType.AcknowledgeOnly,
            ObjectActionType.Tag => RemediationHandlingType.None,
            ObjectActionType.ScanFileVersion => RemediationHandlingType.None,
            ObjectActionType.DiscoveredCopy => RemediationHandlingType.Copy,
            ObjectActionType.DiscoveredAcknowledge => RemediationHandlingType.AcknowledgeOnly,
            ObjectActionType.DiscoveredMove => RemediationHandlingType.Move,
            ObjectActionType.DiscoveredDelete => RemediationHandlingType.Delete,
            _ => throw new ArgumentException(ArgumentExceptionMessage, nameof(actionType))
        };
    }

    /// <summary>
    /// Maps each object action to its remediation family. Allowed-prefixed actions become Allowed,
    /// and Quarantine, BlockedCopied, Delete and Acknowledge become Blocked. Cdr actions without
    /// Manual become DeepCdr, CdrManual actions Manual, and Discovered actions Discovered. Tag
    /// becomes Tagging and ScanFileVersion FileVersion. With the handling type, this fixes the log
    /// type; for example, Delete yields Blocked plus Delete, so BlockedFileRemediationDelete.
    /// </summary>
    private static RemediationType GetRemediationTypeFromAction(ObjectActionType actionType)
    {
        return actionType switch
        {
            ObjectActionType.AllowedQuarantine => RemediationType.Allowed,
            ObjectActionType.AllowedCopy => RemediationType.Allowed,
            ObjectActionType.AllowedDelete => RemediationType.Allowed,
            ObjectActionType.AllowedAcknowledge => RemediationType.Allowed,
            ObjectActionType.Quarantine => RemediationType.Blocked,
            ObjectActionType.BlockedCopied => RemediationType.Blocked,
            ObjectActionType.Delete => RemediationType.Blocked,
            ObjectActionType.Acknowledge => RemediationType.Blocked,
            ObjectActionType.CdrQuarantine => RemediationType.DeepCdr,
            ObjectActionType.CdrCopy => RemediationType.DeepCdr,
            ObjectActionType.CdrDelete => RemediationType.DeepCdr,
            ObjectActionType.CdrAcknowledge => RemediationType.DeepCdr,
            ObjectActionType.CdrManualQuarantine => RemediationType.Manual,
            ObjectActionType.CdrManualQuarantineCopy => RemediationType.Manual,
            ObjectActionType.CdrManualDelete => RemediationType.Manual,
            ObjectActionType.CdrManualAcknowledge => RemediationType.Manual,
            ObjectActionType.DiscoveredDelete => RemediationType.Discovered,
            ObjectActionType.DiscoveredCopy => RemediationType.Discovered,
            ObjectActionType.DiscoveredAcknowledge => RemediationType.Discovered,
            ObjectActionType.DiscoveredMove => RemediationType.Discovered,
            ObjectActionType.Tag => RemediationType.Tagging,
            ObjectActionType.ScanFileVersion => RemediationType.FileVersion,
            _ => throw new ArgumentException(ArgumentExceptionMessage, nameof(actionType))
        };
    }

    /// <summary>
    /// Gives the Discovered log type for each handling type; None or any other value throws, so
    /// this is only reachable for Discovered remediations with one of the four real handling types.
    /// </summary>
    private static LogType GetDiscoveredLogType(RemediationHandlingType remediationHandlingType) =>
        remediationHandlingType switch
        {
            RemediationHandlingType.Delete => LogType.DiscoveredFileRemediationDelete,
            RemediationHandlingType.Move => LogType.DiscoveredFileRemediationMove,
            RemediationHandlingType.Copy => LogType.DiscoveredFileRemediationCopy,
            RemediationHandlingType.AcknowledgeOnly => LogType.DiscoveredFileRemediationAcknowledge,
            _ => throw new ArgumentException(ArgumentExceptionMessage, nameof(remediationHandlingType))
        };

    /// <summary>
    /// Covers the Blocked family with the same four-way mapping and the same rejection of None as
    /// the Discovered variant.
    /// </summary>
    private static LogType GetBlockedLogType(RemediationHandlingType remediationHandlingType) =>
        remediationHandlingType switch
        {
            RemediationHandlingType.Delete => LogType.BlockedFileRemediationDelete,
            RemediationHandlingType.Move => LogType.BlockedFileRemediationMove,
            RemediationHandlingType.Copy => LogType.BlockedFileRemediationCopy,
            RemediationHandlingType.AcknowledgeOnly => LogType.BlockedFileRemediationAcknowledge,
            _ => throw new ArgumentException(ArgumentExceptionMessage, nameof(remediationHandlingType))
        };

    /// <summary>
    /// Covers the Allowed family; each of the four handling types maps to its Allowed log type, and
    /// any other value throws.
    /// </summary>
    private static LogType GetAllowedLogType(RemediationHandlingType remediationHandlingType) =>
        remediationHandlingType switch
        {
            RemediationHandlingType.Delete => LogType.AllowedFileRemediationDelete,
            RemediationHandlingType.Move => LogType.AllowedFileRemediationMove,
            RemediationHandlingType.Copy => LogType.AllowedFileRemediationCopy,
            RemediationHandlingType.AcknowledgeOnly => LogType.AllowedFileRemediationAcknowledge,
            _ => throw new ArgumentException(ArgumentExceptionMessage, nameof(remediationHandlingType))
        };

    /// <summary>
    /// Shared by DeepCdr and Manual remediations, so both are logged under the sanitized log types.
    /// The arm order differs from the sibling helpers, but the mapping is the same four-way one.
    /// </summary>
    private static LogType GetSanitizedLogType(RemediationHandlingType remediationHandlingType) =>
        remediationHandlingType switch
        {
            RemediationHandlingType.Move => LogType.SanitizedFileRemediationMove,
            RemediationHandlingType.Copy => LogType.SanitizedFileRemediationCopy,
            RemediationHandlingType.AcknowledgeOnly => LogType.SanitizedFileRemediationAcknowledge,
            RemediationHandlingType.Delete => LogType.SanitizedFileRemediationDelete,
            _ => throw new ArgumentException(ArgumentExceptionMessage, nameof(remediationHandlingType))
        };

    /// <summary>
    /// Picks the template by audit level: Info produces the success sentence, Critical a failure
    /// sentence, and every other level an empty template with no tokens. The failure sentence
    /// ignores the remediation metadata and so never names a destination. Its tokens follow the
    /// order of the text: the action text for {PostAction}, then the file, source storage and scan
    /// data objects.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(FileBaseDto file, NewStorage storage, ScanDto scan,
        RemediationDto remediationDto, string remediationMetadata, AuditLogLevel logLevel) =>
        logLevel switch
        {
            AuditLogLevel.Info => GetSuccessfulLogDetails(file, storage,remediationDto, scan, remediationMetadata),
            AuditLogLevel.Critical => new LogTemplate()
            {
                Template = $"{{PostAction}} failed for file {file.GetLogInfo().Template} from storage {storage.GetLogInfo().Template} by scan {scan.GetLogInfo().Template}",
                Tokens =
                [
                    GetTextForAction(remediationDto.Type),
                    ..file.GetLogInfo().DataObjects,
                    ..storage.GetLogInfo().DataObjects,
                    ..scan.GetLogInfo().DataObjects
                ]
            },
            _ => new LogTemplate()
            {
                Template = "",
                Tokens = []
            }
        };

    /// <summary>
    /// Builds the success sentence in two stages: a shared prefix with its token list, then an
    /// ending specific to the remediation type. Tagging and FileVersion stop after the prefix. The
    /// other families hand the builder and tokens to a helper that appends one sentence and
    /// possibly extra tokens. Types without an arm throw ArgumentException, though through
    /// CreateLog, NoPostAction and MetaAv already throw earlier in GetLogType.
    /// </summary>
    private static LogTemplate GetSuccessfulLogDetails(FileBaseDto file, NewStorage storage, RemediationDto remediation, ScanDto scan, string remediationMetadata)
    {
        // The prefix ends with a period and a space so that a helper's appended sentence reads as
        // a second sentence. For Tagging and FileVersion, the trailing space stays in the final
        // template.
        var sb = new System.Text.StringBuilder("{PostAction} applied to file " +
                                               $"{file.GetLogInfo().Template} from storage " +
                                               $"{storage.GetLogInfo().Template} by scan " +
                                               $"{scan.GetLogInfo().Template}. ");
        // Token order mirrors the prefix: one action text for {PostAction}, then the file, storage
        // and scan data objects. A helper that names a destination appends its tokens after these,
        // matching where its text lands after the prefix.
        var basicPostActionTokens = new object[]
            {
                GetTextForAction(remediation.Type)
            }
            .Concat(file.GetLogInfo().DataObjects)
            .Concat(storage.GetLogInfo().DataObjects)
            .Concat(scan.GetLogInfo().DataObjects).ToArray();
        // The builder is created per call and appended to by at most one helper, so the ending is
        // added exactly once.
        return remediation.Type switch
        {
            RemediationType.Tagging => new LogTemplate()
            {
                Template = sb.ToString(),
                Tokens = basicPostActionTokens
            },
            RemediationType.FileVersion => new LogTemplate()
            {
                Template = sb.ToString(),
                Tokens = basicPostActionTokens
            },
            RemediationType.Blocked => GetBlockedFileRemediationMessage(remediation.HandlingType,
                remediationMetadata, sb, basicPostActionTokens),
            RemediationType.DeepCdr => GetSanitizedFileRemediationMessage(remediation.HandlingType,
                remediationMetadata, sb, basicPostActionTokens),
            RemediationType.Manual => GetSanitizedFileRemediationMessage(remediation.HandlingType,
                remediationMetadata, sb, basicPostActionTokens),
            RemediationType.Allowed => GetAllowedFileRemediationMessage(remediation.HandlingType,
                remediationMetadata, sb, basicPostActionTokens),
            RemediationType.Discovered => GetDiscoveredFileRemediationMessage(remediation.HandlingType,
                remediationMetadata, sb, basicPostActionTokens),
            _ => throw new ArgumentException(nameof(remediation.Type))
        };
    }

    /// <summary>
    /// Appends the outcome for a discovered file. Acknowledge and Delete add only fixed text and
    /// pass a copy of the prefix tokens. Copy and Move also name the destination, parsing the
    /// metadata once for the text and again for the tokens. If the metadata yields no destination,
    /// the text ends after "to storage " and no tokens are added. Other handling types, including
    /// None, throw ArgumentOutOfRangeException.
    /// </summary>
    private static LogTemplate GetDiscoveredFileRemediationMessage(RemediationHandlingType handlingType,
        string remediationMetadata, System.Text.StringBuilder sb, object[] tokens) =>
        handlingType switch
        {
            RemediationHandlingType.AcknowledgeOnly => new LogTemplate()
                { Template = sb.Append("The discovered file was kept.").ToString(), Tokens = tokens.ToArray<object>() },
            RemediationHandlingType.Copy => new LogTemplate()
            {
                Template = sb.Append($"The discovered file was copied to storage " +
                                     $"{GetDestinationStorageAndPath(remediationMetadata).Template}")
                    .ToString(),
                Tokens = [..tokens, ..GetDestinationStorageAndPath(remediationMetadata).Tokens]
            },
            RemediationHandlingType.Delete => new LogTemplate()
                { Template = sb.Append("The discovered file was deleted from storage.").ToString(), Tokens = tokens.ToArray<object>() },
            RemediationHandlingType.Move => new LogTemplate()
            {
                Template = sb.Append("The discovered file was moved to storage " +
                                     $"{GetDestinationStorageAndPath(remediationMetadata).Template}").ToString(),
                Tokens = [..tokens, ..GetDestinationStorageAndPath(remediationMetadata).Tokens]
            },
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType))
        };

    /// <summary>
    /// Blocked counterpart of the discovered helper. The delete sentence says only that the file
    /// was deleted, without "from storage". Move and Copy read the destination from move/copy
    /// metadata.
    /// </summary>
    private static LogTemplate GetBlockedFileRemediationMessage(RemediationHandlingType handlingType,
        string remediationMetadata, System.Text.StringBuilder sb, object[] tokens) => handlingType switch
    {
        RemediationHandlingType.Move => new LogTemplate()
        {
            Template = sb.Append("The blocked file was moved to storage " +
                                 $"{GetDestinationStorageAndPath(remediationMetadata).Template}").ToString(),
            Tokens = [..tokens, ..GetDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.Copy => new LogTemplate()
        {
            Template = sb.Append("The blocked file was copied to storage " +
                                 $"{GetDestinationStorageAndPath(remediationMetadata).Template}")
                .ToString(),
            Tokens = [..tokens, ..GetDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.Delete => new LogTemplate()
            { Template = sb.Append("The blocked file was deleted.").ToString(), Tokens = tokens.ToArray<object>() },
        RemediationHandlingType.AcknowledgeOnly => new LogTemplate()
            { Template = sb.Append("The blocked file was kept.").ToString(), Tokens = tokens.ToArray<object>() },
        _ => throw new ArgumentOutOfRangeException(nameof(handlingType))
    };

    /// <summary>
    /// Allowed counterpart with the same structure; destination text and tokens are added only for
    /// Move and Copy.
    /// </summary>
    private static LogTemplate GetAllowedFileRemediationMessage(RemediationHandlingType handlingType,
        string remediationMetadata, System.Text.StringBuilder sb, object[] tokens) => handlingType switch
    {
        RemediationHandlingType.Move => new LogTemplate()
        {
            Template = sb.Append("The allowed file was moved to storage " +
                                 $"{GetDestinationStorageAndPath(remediationMetadata).Template}").ToString(),
            Tokens = [..tokens, ..GetDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.Copy => new LogTemplate()
        {
            Template = sb.Append("The allowed file was copied to storage " +
                                 $"{GetDestinationStorageAndPath(remediationMetadata).Template}")
                .ToString(),
            Tokens = [..tokens, ..GetDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.AcknowledgeOnly => new LogTemplate()
            { Template = sb.Append("The allowed file was kept.").ToString(), Tokens = tokens.ToArray<object>() },
        RemediationHandlingType.Delete => new LogTemplate()
        {
            Template = sb.Append("The allowed file was deleted from storage.").ToString(),
            Tokens = tokens.ToArray<object>()
        },
        _ => throw new ArgumentOutOfRangeException(nameof(handlingType))
    };

    /// <summary>
    /// Used for both DeepCdr and Manual remediations. Unlike the other helpers, every handling type
    /// names a destination, including keep and delete. The metadata is parsed as sanitization
    /// metadata rather than move/copy metadata.
    /// </summary>
    private static LogTemplate GetSanitizedFileRemediationMessage(RemediationHandlingType handlingType,
        string remediationMetadata, System.Text.StringBuilder sb, object[] tokens) => handlingType switch
    {
        RemediationHandlingType.Move => new LogTemplate()
        {
            Template = sb.Append("The sanitized file was moved to storage " +
                                 $"{GetDeepCdrDestinationStorageAndPath(remediationMetadata).Template}").ToString(),
            Tokens = [..tokens, ..GetDeepCdrDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.Copy => new LogTemplate()
        {
            Template = sb.Append("The sanitized file was copied to storage " +
                                 $"{GetDeepCdrDestinationStorageAndPath(remediationMetadata).Template}")
                .ToString(),
            Tokens = [..tokens, ..GetDeepCdrDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.AcknowledgeOnly => new LogTemplate()
        {
            Template = sb.Append("The sanitized file was kept on storage " +
                                 $"{GetDeepCdrDestinationStorageAndPath(remediationMetadata).Template}").ToString(),
            Tokens = [..tokens, ..GetDeepCdrDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        RemediationHandlingType.Delete => new LogTemplate()
        {
            Template = sb.Append("The sanitized file was deleted from storage " +
                                 $"{GetDeepCdrDestinationStorageAndPath(remediationMetadata).Template}").ToString(),
            Tokens = [..tokens, ..GetDeepCdrDestinationStorageAndPath(remediationMetadata).Tokens]
        },
        _ => throw new ArgumentOutOfRangeException(nameof(handlingType))
    };

    /// <summary>
    /// Turns move/copy metadata JSON into a destination fragment and its tokens. Both the outer and
    /// the nested parse must produce an object. If either yields null, the method returns an empty
    /// template and no tokens, so text and tokens stay in step for the caller.
    /// </summary>
    private static LogTemplate GetDestinationStorageAndPath(string remediationMetadata)
    {
        // The outer object carries the relative object name and a nested JSON string describing
        // the destination storage.
        var fileMovedCopyDto = JsonParser<FileMoveCopyMetadata>.Deserialize(remediationMetadata);
        if (fileMovedCopyDto == null)
            return new LogTemplate()
            {
                Template = "",
                Tokens = []
            };
        // The destination storage is serialized inside the metadata as a string, so it needs a
        // second parse.
        var destinationStorage =
            JsonParser<NewStorage>.Deserialize(fileMovedCopyDto.DestinationStorageMetadata);

        // The fragment holds the destination storage's placeholders followed by
        // {RelativeObjectName}. Tokens follow the same order: storage data objects, then the
        // relative name. GetDestinationStorageLogInfo is called once for the text and once for the
        // tokens.
        if (destinationStorage != null)
            return new LogTemplate()
            {
                Template = $"{destinationStorage.GetDestinationStorageLogInfo().Template}" +
                           $" Destination objectPath: {{RelativeObjectName}}",
                Tokens = [
                    ..destinationStorage.GetDestinationStorageLogInfo().DataObjects,
                    fileMovedCopyDto.RelativeObjectName
                ]
            };

        // Reached when the nested storage JSON parses to null; the outer object's relative name is
        // then dropped as well.
        return new LogTemplate()
        {
            Template = "",
            Tokens = []
        };
    }

    /// <summary>
    /// Has the same shape as GetDestinationStorageAndPath, but parses sanitization metadata. It
    /// takes the path from ObjectNameWithFolderStructure while still filling the
    /// {RelativeObjectName} placeholder.
    /// </summary>
    private static LogTemplate GetDeepCdrDestinationStorageAndPath(string remediationMetadata)
    {
        var sanitizationResultDto = JsonParser<ObjectSanitizationMetadata>.Deserialize(remediationMetadata);
        if (sanitizationResultDto == null)
            return new LogTemplate()
            {
                Template = "",
                Tokens = []
            };

        // A null nested storage string is passed to the parser as an empty string rather than as
        // null.
        var destinationStorage =
            JsonParser<NewStorage>.Deserialize(sanitizationResultDto.DestinationStorageMetadata ?? string.Empty);
        // The null-forgiving operator only silences the nullable warning; if
        // ObjectNameWithFolderStructure is null, a null token is still added.
        if (destinationStorage != null)
            return new LogTemplate()
            {
                Template = $"{destinationStorage.GetDestinationStorageLogInfo().Template}" +
                           $" Destination objectPath: {{RelativeObjectName}}",
                Tokens = [
                    ..destinationStorage.GetDestinationStorageLogInfo().DataObjects,
                    sanitizationResultDto.ObjectNameWithFolderStructure!
                ]
            };

        // Reached when the destination storage parses to null; as in the move/copy variant, the
        // object name is then omitted too.
        return new LogTemplate()
        {
            Template = "",
            Tokens = []
        };
    }

    /// <summary>
    /// Supplies the text that fills {PostAction}. DeepCdr uses the Allowed wording and Manual the
    /// Blocked wording, although both use the sanitized log types and sentence endings.
    /// NoPostAction, MetaAv and unlisted types throw ArgumentOutOfRangeException.
    /// </summary>
    private static string GetTextForAction(RemediationType postActionType) =>
        postActionType switch
        {
            RemediationType.Tagging => "Tagging",
            RemediationType.Blocked => "Blocked file remediation",
            RemediationType.Allowed => "Allowed file remediation",
            RemediationType.DeepCdr => "Allowed file remediation",
            RemediationType.Manual => "Blocked file remediation",
            RemediationType.Discovered => "Discovered file remediation",
            RemediationType.FileVersion => "Scan file versions",
            _ => throw new ArgumentOutOfRangeException(nameof(postActionType))
        };
}
