/*
 * Request bodies for turning an external logger on or off and for adding or updating a UDP syslog
 * logger, checked by data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateExternalLoggerStatusParameters
    {
        [DataMember, Required] public string Id { get; set; }
        [DataMember] public bool IsEnabled { get; set; }
    }

    [DataContract]
    public class AddUdpSyslogExternalLoggerParameters
    {
        [DataMember] public bool IsEnabled { get; set; }
        [DataMember] public ExternalLoggerTypeDto LoggerType { get; set; }
        [DataMember, Required] public string ServerAddress { get; set; }
        /// <summary>
        /// Range rejects 0 and any value above 65535. An omitted port deserializes as 0 and so
        /// fails validation.
        /// </summary>
        [DataMember, Range(1, 65535)] public int Port { get; set; }
        [DataMember] public jalridex.mdss.core.infrastructure.SyslogOutputFormatDto Format { get; set; }
        [DataMember] public SyslogFacilityDto Facility { get; set; }
    }

    [DataContract]
    public sealed class UpdateUdpSyslogExternalLoggerParameters : AddUdpSyslogExternalLoggerParameters
    {
        /// <summary>
        /// An update reuses every add field and additionally requires the Id of the logger to
        /// change.
        /// </summary>
        [DataMember, Required] public string Id { get; set; }
    }
}
