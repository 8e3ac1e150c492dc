/*
 * Four operation kinds as a data-contract enum, each member serialized by its name.
 */
using System.Runtime.Serialization;

namespace jalridex.mdss.eventbus;

[DataContract]
public enum ExternalLoggerOperationType
{
    [EnumMember]
    Add = 0,
    [EnumMember]
    Delete = 1,
    [EnumMember]
    Update = 2,
    [EnumMember]
    UpdateStatus = 3,
}
