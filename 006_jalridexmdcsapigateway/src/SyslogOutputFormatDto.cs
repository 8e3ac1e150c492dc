/*
 * Defines the syslog output formats for data contract serialization; RFC5424 is the only member.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public enum SyslogOutputFormatDto
    {
        [EnumMember]
        RFC5424
    }
}
