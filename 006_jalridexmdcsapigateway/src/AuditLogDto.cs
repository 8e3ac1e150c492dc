using System.Runtime.Serialization;
using jalridex.mdcs.models;
using CommonLogLevel = jalridex.mdcs.common.LogLevel;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AuditLogDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string UserId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public DateTime TimeStamp { get; set; }
        [DataMember] public string Details { get; set; }
        [DataMember] public LogType LogType { get; set; }
        [DataMember] public CategoryType Category { get; set; }
        [DataMember] public AuditLogLevel LogLevel { get; set; }
    }

    internal static class AuditLogLevelExtensions
    {
        /// <summary>
        /// Folds the Serilog levels onto the four audit levels; Verbose counts as Debug, Notice as Info, Critical and Fatal as Error.
        /// </summary>
        internal static AuditLogLevel ToAuditLogLevel(this CommonLogLevel level) => level switch
        {
            <= CommonLogLevel.Debug => AuditLogLevel.Debug,
            <= CommonLogLevel.Notice => AuditLogLevel.Info,
            CommonLogLevel.Warning => AuditLogLevel.Warn,
            _ => AuditLogLevel.Error
        };
    }
}
