using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

internal static class AuditLogExtensions
{
    internal static TemplateLog GetLogInfo(this LogMessageDto log)
    {
        LogTemplate tokens = new LogTemplate
        {
            Template = $"category: {{Category}}, type: {{Type}}, Details: {log.LogTemplate.Template}"
        };
        // Category and LogType come first so they fill {Category} and {Type}; the caller's tokens
        // follow in order.
        tokens.Tokens = [log.Category, log.LogType, .. log.LogTemplate.Tokens];
        return new(tokens.Template, tokens.Tokens);
    }

    /// <summary>
    /// The older enums carry the newer ones' numbers, apart from the two log types and the category
    /// the newer enums hold under other numbers. Details is already rendered text, so it goes in
    /// as a literal token.
    /// </summary>
    internal static LogMessageDto ToLogMessageDto(this jalridex.mdcs.models.AuditLog log) => new()
    {
        LogAuditLogLevel = (AuditLogLevel)log.LogAuditLogLevel,
        LogType = log.LogType switch
        {
            jalridex.mdcs.models.LogType.FileSanitizedEncryptedOriginal => LogType.FileSanitizedEncryptedOriginal,
            jalridex.mdcs.models.LogType.ReportRemoved => LogType.ReportRemoved,
            var logType => (LogType)logType
        },
        Category = log.Category == jalridex.mdcs.models.CategoryType.Reports ? CategoryType.Reports : (CategoryType)log.Category,
        UserId = log.UserId,
        UserName = log.UserName,
        TimeStamp = log.TimeStamp,
        LogTemplate = new LogTemplate { Template = "{Details:l}", Tokens = [log.Details] }
    };
}
