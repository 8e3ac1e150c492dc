/*
 * Data contracts for one log entry sent over RPC: an id, a level, the rendered text and a nested
 * set of properties, namely type, category, timestamp and user. Every DataMember names its wire
 * field explicitly, with the same name as the property. Renaming a C# property therefore leaves
 * the serialized names unchanged.
 */
using System;
using jalridex.mdcs.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class SerilogLogRpcMessage
    {
        [DataMember(Name = "Id")]
        public string Id { get; set; }
        [DataMember(Name = "Level")]
        public LogLevel Level { get; set; }
        [DataMember(Name = "Properties")]
        public LogPropertiesRpcMessage Properties { get; set; }
        [DataMember(Name = "RenderedMessage")]
        public string RenderedMessage { get; set; }
    }

    [DataContract]
    public sealed class LogPropertiesRpcMessage
    {
        [DataMember(Name = "LogType")]
        public jalridex.mdcs.models.LogType LogType { get; set; }
        [DataMember(Name = "Category")]
        public jalridex.mdcs.models.CategoryType Category { get; set; }
        /// <summary>
        /// DateTime carries no offset, so the meaning of the value depends on the Kind the sender
        /// sets.
        /// </summary>
        [DataMember(Name = "EventTimestamp")]
        public DateTime EventTimestamp { get; set; }
        [DataMember(Name = "UserId")]
        public string UserId { get; set; }
        [DataMember(Name = "UserName")]
        public string UserName { get; set; }
    }
}
