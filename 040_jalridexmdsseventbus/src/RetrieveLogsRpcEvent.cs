/*
 * Carries a start index, a count and an audit log filter in one request.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class RetrieveLogsRpcEvent : EventBusInternalMessage
    {
        /// <summary>
        /// Neither int is range-checked here, and both are 0 when unset.
        /// </summary>
        [DataMember(Name = nameof(StartIndex))]
        public int StartIndex { get; set; }
        [DataMember(Name = nameof(Count))]
        public int Count { get; set; }
        [DataMember(Name = nameof(AuditLogFilter))]
        public AuditLogFilter AuditLogFilter { get; set; }
    }
}
