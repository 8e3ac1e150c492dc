/*
 * External logger kinds as a data contract; SyslogUdp, value 0, is the only member.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public enum ExternalLoggerTypeDto
    {
        [EnumMember]
        SyslogUdp = 0
    }
}
