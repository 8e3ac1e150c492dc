/*
 * Holds the common audit-record fields: level, type, category, acting user, UTC timestamp, and a
 * message template with its tokens.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure {
    [Serializable]
    public class LogMessageDto {
        public AuditLogLevel LogAuditLogLevel { get; set; }

        public LogType LogType { get; set; }
        public CategoryType Category { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public DateTime TimeStamp { get; set; }
        public LogTemplate LogTemplate { get; set; }
    }
}
