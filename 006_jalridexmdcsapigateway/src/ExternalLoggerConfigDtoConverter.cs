/*
 * Converts external logger settings between event-bus RPC messages and client DTOs. In the inbound
 * direction, ConvertToDto casts the logger type and turns UdpSyslog connection settings into a
 * syslog DTO by casting its enums. In the outbound direction, ConvertToRpcMessage accepts only the
 * SyslogUdp DTO type and maps facility and format through explicit switches that throw on unknown
 * values. Syslog over UDP is the only transport either direction handles; any other type throws
 * ArgumentOutOfRangeException. When the type is right but the settings instance is missing or of
 * another class, both directions return an empty settings object.
 */
using System;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class ExternalLoggerConfigDtoConverter
    {
        /// <summary>
        /// LoggerType is cast by number into the infrastructure enum, so the two enums must share
        /// underlying values. The nested ConvertToDto receives the original RPC type, not the cast
        /// one.
        /// </summary>
        internal static ExternalLoggerConfigDto ConvertToDto(ExternalLoggerConfigRpcMessage externalLoggerConfigRpcMessage)
        {
            return new ExternalLoggerConfigDto
            {
                Id = externalLoggerConfigRpcMessage.Id,
                IsEnabled = externalLoggerConfigRpcMessage.IsEnabled,
                LoggerType = (mdss.core.infrastructure.ExternalLoggerTypeDto)externalLoggerConfigRpcMessage.LoggerType,
                ConnectionSettings = ConvertToDto(externalLoggerConfigRpcMessage.LoggerType, externalLoggerConfigRpcMessage.ConnectionSettings)
            };
        }

        /// <summary>
        /// Builds the RPC settings from a client DTO; any logger type other than SyslogUdp throws.
        /// </summary>
        internal static ExternalLoggerConnectionSettingsRpcMessage ConvertToRpcMessage(ExternalLoggerTypeDto externalLoggerType, ExternalLoggerConnectionSettingsDto externalLoggerConnectionSettings)
        {
            // The type is checked before the settings object, so a SyslogUdp request with null or
            // mismatched settings still returns a default SyslogUdp RPC message instead of
            // throwing.
            if (externalLoggerType == ExternalLoggerTypeDto.SyslogUdp)
            {
                if (externalLoggerConnectionSettings is not SyslogUdpConnectionSettingsDto syslogUdpConnectionSettingsDto)
                {
                    return new SyslogUdpConnectionSettingsRpcMessage();
                }

                // Address and port are copied unchecked. Facility and format go through the
                // switches below, so an unknown facility or any format other than RFC5424 throws
                // here.
                return new SyslogUdpConnectionSettingsRpcMessage
                {
                    ServerAddress = syslogUdpConnectionSettingsDto.ServerAddress,
                    Port = syslogUdpConnectionSettingsDto.Port,
                    Facility = ConvertToSyslogFacility(syslogUdpConnectionSettingsDto.Facility),
                    Format = ConvertToSyslogOutputFormat(syslogUdpConnectionSettingsDto.Format)
                };
            }

            throw new ArgumentOutOfRangeException(nameof(externalLoggerType));
        }

        /// <summary>
        /// This is the reverse of ConvertToRpcMessage for messages read back. Unlike the outbound
        /// direction, it casts the facility and format enums directly, so an unknown number passes
        /// through instead of throwing.
        /// </summary>
        private static ExternalLoggerConnectionSettingsDto ConvertToDto(ExternalLoggerType externalLoggerType, ExternalLoggerConnectionSettingsRpcMessage externalLoggerConnectionSettings)
        {
            // The RPC enum member is UdpSyslog here, while the DTO side uses SyslogUdp.
            if (externalLoggerType == ExternalLoggerType.UdpSyslog)
            {
                // A null or differently typed settings message yields a default syslog DTO,
                // mirroring the outbound case.
                if (externalLoggerConnectionSettings is not SyslogUdpConnectionSettingsRpcMessage syslogUdpConnectionSettingsRpcMessage)
                {
                    return new SyslogUdpConnectionSettingsDto();
                }

                return new SyslogUdpConnectionSettingsDto
                {
                    ServerAddress = syslogUdpConnectionSettingsRpcMessage.ServerAddress,
                    Port = syslogUdpConnectionSettingsRpcMessage.Port,
                    Facility = (SyslogFacilityDto)syslogUdpConnectionSettingsRpcMessage.Facility,
                    Format = (mdss.core.infrastructure.SyslogOutputFormatDto)syslogUdpConnectionSettingsRpcMessage.Format
                };
            }

            throw new ArgumentOutOfRangeException(nameof(externalLoggerType));
        }

        /// <summary>
        /// Maps each of the 24 facilities by name rather than by cast, so the result does not
        /// depend on the numeric values of either enum.
        /// </summary>
        private static SyslogFacility ConvertToSyslogFacility(SyslogFacilityDto syslogFacilityDto)
        {
            switch (syslogFacilityDto)
            {
                case SyslogFacilityDto.KernelMessages:
                    return SyslogFacility.KernelMessages;
                case SyslogFacilityDto.UserLevelMessages:
                    return SyslogFacility.UserLevelMessages;
                case SyslogFacilityDto.MailSystem:
                    return SyslogFacility.MailSystem;
                case SyslogFacilityDto.SystemDaemons:
                    return SyslogFacility.SystemDaemons;
                case SyslogFacilityDto.SecurityOrAuthorizationMessages1:
                    return SyslogFacility.SecurityOrAuthorizationMessages1;
                case SyslogFacilityDto.InternalMessages:
                    return SyslogFacility.InternalMessages;
                case SyslogFacilityDto.LinePrinterSubsystem:
                    return SyslogFacility.LinePrinterSubsystem;
                case SyslogFacilityDto.NetworkNewsSubsystem:
                    return SyslogFacility.NetworkNewsSubsystem;
                case SyslogFacilityDto.UUCPSubsystem:
                    return SyslogFacility.UUCPSubsystem;
                case SyslogFacilityDto.ClockDaemon1:
                    return SyslogFacility.ClockDaemon1;
                case SyslogFacilityDto.SecurityOrAuthorizationMessages2:
                    return SyslogFacility.SecurityOrAuthorizationMessages2;
                case SyslogFacilityDto.FTPDaemon:
                    return SyslogFacility.FTPDaemon;
                case SyslogFacilityDto.NTPSubsystem:
                    return SyslogFacility.NTPSubsystem;
                case SyslogFacilityDto.LogAudit:
                    return SyslogFacility.LogAudit;
                case SyslogFacilityDto.LogAlert:
                    return SyslogFacility.LogAlert;
                case SyslogFacilityDto.ClockDaemon2:
                    return SyslogFacility.ClockDaemon2;
                case SyslogFacilityDto.LocalUse0:
                    return SyslogFacility.LocalUse0;
                case SyslogFacilityDto.LocalUse1:
                    return SyslogFacility.LocalUse1;
                case SyslogFacilityDto.LocalUse2:
                    return SyslogFacility.LocalUse2;
                case SyslogFacilityDto.LocalUse3:
                    return SyslogFacility.LocalUse3;
                case SyslogFacilityDto.LocalUse4:
                    return SyslogFacility.LocalUse4;
                case SyslogFacilityDto.LocalUse5:
                    return SyslogFacility.LocalUse5;
                case SyslogFacilityDto.LocalUse6:
                    return SyslogFacility.LocalUse6;
                case SyslogFacilityDto.LocalUse7:
                    return SyslogFacility.LocalUse7;
                // Any value without a named case, such as an integer cast into the enum, throws
                // with that value attached.
                default:
                    throw new ArgumentOutOfRangeException(nameof(syslogFacilityDto), syslogFacilityDto, null);
            }
        }

        /// <summary>
        /// RFC5424 is the only accepted output format; any other value throws.
        /// </summary>
        private static SyslogOutputFormat ConvertToSyslogOutputFormat(mdss.core.infrastructure.SyslogOutputFormatDto syslogOutputFormatDto)
        {
            // Adding an output format to the DTO enum needs a matching case here; otherwise
            // requests using it throw.
            switch (syslogOutputFormatDto)
            {
                case mdss.core.infrastructure.SyslogOutputFormatDto.RFC5424:
                    return SyslogOutputFormat.RFC5424;
                default:
                    throw new ArgumentOutOfRangeException(nameof(syslogOutputFormatDto), syslogOutputFormatDto, null);
            }
        }
    }
}
