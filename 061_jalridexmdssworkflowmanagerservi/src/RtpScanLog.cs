/*
 * Builds audit log entries for real-time processing (RTP) scan actions. CreateLog works out the
 * handling type, the optional start date and a "was" or "could not be" phrase, then hands them to
 * GetTemplateAndDetails. That method picks one of two sentence shapes and fills a token list in
 * the same order as the placeholders appear in the sentence. Storage details from
 * GetStorageInfoTemplate are spliced into both shapes just after the user.
 */
using System;
using System.Collections.Generic;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using EnumerableSelect = System.Linq.Enumerable;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal static class RtpScanLog
{
    /// <summary>
    /// Doubled braces in the interpolated strings come out as literal placeholders such as {User}.
    /// The Changed shape takes the tokens handling type, user, then storage. The other shape takes
    /// action, user, storage, then start date.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(RtpScanAction action,
                                                    RealTimeHandlingType? handlingType, 
                                                    UserInfo userInfo,
                                                    StorageDto storage,
                                                    string auditLevelMessage, 
                                                    DateTime? startDate = null)
    {
        var (storageInfoMessage, storageDataObjects) = GetStorageInfoTemplate(storage);
        // When the storage message is blank, its tokens are dropped, so the token count always
        // matches the placeholders.
        var storageTokens = string.IsNullOrWhiteSpace(storageInfoMessage) ? EnumerableSelect.Empty<object>() : storageDataObjects;

        // A Changed action without a handling type falls through to the generic sentence, which
        // then reads "... was changed by ...".
        if (action == RtpScanAction.Changed && handlingType.HasValue)
        {
            var infoTemplate = new LogTemplate
            {
                Template = $"Real Time Process handling type {auditLevelMessage} changed to {{NewHandlingType}} by {{User}}{storageInfoMessage}",
            };

            List<object> handlingTokenList =
                [
                    GetHandlingTypeString(handlingType.Value),
                    userInfo.UserName
                ];

            handlingTokenList.AddRange(storageTokens);
            infoTemplate.Tokens = handlingTokenList.ToArray();

            return infoTemplate;
        }

        // Only Enabled with a start date gets this suffix; every other action ignores the date.
        var startDateTemplate = action == RtpScanAction.Enabled && startDate.HasValue
            ? " discovering files modified since {RealTimeStartDate}"
            : string.Empty;

        object[] startDateDataObjects = action == RtpScanAction.Enabled && startDate.HasValue
            ? [startDate.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")]
            : [];

        var template = new LogTemplate
        {
            Template =
                $"Real Time Process {auditLevelMessage} {{Action}} by {{User}}{storageInfoMessage}{startDateTemplate}",
        };

        List<object> tokenList =
        [
            action.ToString().ToLowerInvariant(),
            userInfo.UserName
        ];

        tokenList.AddRange(storageTokens);
        tokenList.AddRange(startDateDataObjects);
        template.Tokens = tokenList.ToArray();

        return template;
    }

    /// <summary>
    /// Only the Changed path calls this; any handling type other than these two throws.
    /// </summary>
    private static string GetHandlingTypeString(RealTimeHandlingType handlingType)
    {
        return handlingType switch
        {
            RealTimeHandlingType.Polling => "polling",
            RealTimeHandlingType.EventBased => "event based",
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType))
        };
    }

    /// <summary>
    /// A null storage yields an empty message and no tokens. Otherwise the storage's own template
    /// follows " for storage", and its data objects follow in the same order.
    /// </summary>
    private static (string infoMessage, object[] dataObjects) GetStorageInfoTemplate(StorageDto storage)
    {
        var storageInfoMessage = string.Empty;
        var storageDataObjects = Array.Empty<object>();

        if (storage != null)
        {
            storageInfoMessage += $" for storage {storage.GetDtoLogInfo().Template}";
            storageDataObjects = storage.GetDtoLogInfo().DataObjects;
        }

        return (storageInfoMessage, storageDataObjects);
    }

    public static LogMessageDto CreateLog(Scan scan,
                                      ConfigureRtpScanCommandRequest configureRtpScanCommandRequest,
                                      RtpScanAction action,
                                      StorageDto storage,
                                      UserInfo userInfo,
                                      AuditLogLevel auditLogLevel)
    {
        // Starts from the scan's current handling type, or null when there is no scan.
        RealTimeHandlingType? handlingType = null;
        if (scan != null)
        {
            handlingType = scan.RealTimeHandlingType;
        }

        // For Changed, the requested new type replaces the scan's current one. This dereferences
        // the nested DTOs without null checks.
        if (action == RtpScanAction.Changed && configureRtpScanCommandRequest != null)
        {
            handlingType = configureRtpScanCommandRequest.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.HandlingType;
        }

        // A null request or a null RealTimeScanConfig gives a null start date, so no date suffix
        // is added.
        var startDate = configureRtpScanCommandRequest?.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig?.StartDate;

        // Success reads "was"; any other level reads "could not be", as in "Real Time Process
        // could not be enabled by ...".
        var auditLevelMessage = auditLogLevel == AuditLogLevel.Success ? "was" : "could not be";

        var logMessageDto = new LogMessageDto
        {
            UserId = userInfo.UserId,
            UserName = userInfo.UserName,
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.RealTimeProcessing,
            LogType = LogType.RtpScanModified,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(action, handlingType, userInfo, storage, auditLevelMessage, startDate)
        };

        return logMessageDto;
    }

    public enum RtpScanAction
    {
        Enabled,
        Disabled,
        Changed,
        Cleaned,
        Deleted
    };
}
