/*
 * Builds a log message template and its matching argument array that describe one external
 * logger's connection settings, with one overload for each of three settings types. The Syslog UDP
 * and TCP overloads produce the same template and fields, and the Kafka overload logs its address
 * list, topic and configuration string instead.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.logging.service;

static class ExternalLoggerConnectionSettingsExtensions
{
    public static TemplateLog GetLogInfo(this SyslogUdpConnectionSettings externalLogger)
    {
        // Arguments fill the placeholders by position, so this array must stay in the template's
        // order: ServerAddress, Port, Facility, Format.
        return new(
            "(serverAddress: {ServerAddress}; port: {Port}, facility: {Facility}; format: {Format})",
            [
                externalLogger.ServerAddress,
                externalLogger.Port,
                externalLogger.Facility,
                externalLogger.Format
            ]);
    }

    public static TemplateLog GetLogInfo(this SyslogTcpConnectionSettings externalLogger)
    {
        return new(
            "(serverAddress: {ServerAddress}; port: {Port}, facility: {Facility}; format: {Format})",
            [
                externalLogger.ServerAddress,
                externalLogger.Port,
                externalLogger.Facility,
                externalLogger.Format
            ]);
    }

    public static TemplateLog GetLogInfo(this KafkaConnectionSettings externalLogger)
    {
        // The first placeholder is named ServerAddressList in the template but is filled from
        // ServerAddressWithPortList.
        return new(
            "(serverAddressList: {ServerAddressList}; topic: {Topic}; configuration: {Configuration})",
            [
                externalLogger.ServerAddressWithPortList,
                externalLogger.Topic,
                externalLogger.Configuration
            ]);
    }
}
