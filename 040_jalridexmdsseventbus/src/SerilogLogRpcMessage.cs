/*
 * Holds two contracts. One is a log record with id, level, rendered text and a nested properties
 * object; the other is that properties object, with log type, category, timestamp and user fields.
 */
using System;
using System.Runtime.Serialization;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class SerilogLogRpcMessage
{
    [DataMember(Name = nameof(Id))] 
    public string Id { get; set; }

    [DataMember(Name = nameof(Level))]
    public LogLevel Level { get; set; }

    /// <summary>
    /// Properties is a separate contract object, and nothing here prevents it from arriving null.
    /// </summary>
    [DataMember(Name = nameof(Properties))]
    public LogPropertiesRpcMessage Properties { get; set; }
    
    [DataMember(Name = nameof(RenderedMessage))]
    public string RenderedMessage { get; set; }
}

[DataContract]
public sealed class LogPropertiesRpcMessage
{
    [DataMember(Name = nameof(LogType))]
    public LogType LogType { get; set; }

    [DataMember(Name = nameof(Category))]
    public CategoryType Category { get; set; }

    /// <summary>
    /// EventTimestamp is a plain DateTime whose Kind is not fixed here.
    /// </summary>
    [DataMember(Name = nameof(EventTimestamp))]
    public DateTime EventTimestamp { get; set; }
    
    [DataMember(Name = nameof(UserId))]
    public string UserId { get; set; }
    
    [DataMember(Name = nameof(UserName))]
    public string UserName { get; set; }
}
