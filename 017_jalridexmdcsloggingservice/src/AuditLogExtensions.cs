/*
 * Builds the message template for an audit log entry. It puts category and type placeholders in
 * front of the entry's own template.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

internal static class AuditLogExtensions
{
    internal static TemplateLog GetLogInfo(this LogMessageDto log)
    {
        // The two new tokens go first to match the order of the new placeholders. For example, the
        // template "saved {Item}" with tokens ["x"] becomes "category: {Category}, type: {Type},
        // Details: saved {Item}" with tokens [Category, LogType, "x"].
        LogTemplate customQueryLogMessageTemplate = new LogTemplate
        {
            Template = ("category: {Category}, type: {Type}, Details: " + log.LogTemplate.Template),
            Tokens = [log.Category, log.LogType, ..log.LogTemplate.Tokens]
        };

        LogTemplate rpcLogMessageTemplate =  customQueryLogMessageTemplate;

        return new TemplateLog(rpcLogMessageTemplate.Template, rpcLogMessageTemplate.Tokens);
    }
}
