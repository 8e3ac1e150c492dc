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
}
