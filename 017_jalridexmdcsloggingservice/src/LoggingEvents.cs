/*
 * Maps each logging event name to the bus settings used to declare and bind its queue. Each public
 * constant's value is its own name, and it is the key into a dictionary built once when the type
 * initializes. All six entries use a direct exchange with the same queue flags. AddLog has its own
 * exchange and CleanupLogs uses dispatcher_logging; the other four share gateway_logging. Callers
 * read the settings through GetOptions.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdcs.logging.service
{
    static class LoggingEvents
    {
        /// <summary>
        /// The value equals the identifier, for example AddLog is "AddLog", so renaming a constant
        /// also changes the key callers must pass.
        /// </summary>
        public const string AddLog = nameof(AddLog);
        public const string CleanupLogs = nameof(CleanupLogs);
        public const string GetExternalLogger = nameof(GetExternalLogger);
        public const string ModifyExternalLogger = nameof(ModifyExternalLogger);
        public const string RetrieveExternalLoggers = nameof(RetrieveExternalLoggers);
        public const string RetrieveLogs = nameof(RetrieveLogs);

        private static readonly Dictionary<string, EventBusOptions> Options = new()
        {
            { AddLog, GetDirectEventBusOptions("add_log_queue", "add_log", "add_log")},
            { CleanupLogs, GetDirectEventBusOptions("cleanup_logs_queue", "dispatcher_logging", "cleanup_logs")},
            { GetExternalLogger, GetDirectEventBusOptions("get_external_loggers_queue", GatewayLogging, "get_external_loggers")},
            { ModifyExternalLogger, GetDirectEventBusOptions("modify_external_logger_queue", GatewayLogging, "modify_external_logger")},
            { RetrieveExternalLoggers, GetDirectEventBusOptions("retrieve_external_loggers_queue", GatewayLogging, "retrieve_external_loggers")},
            { RetrieveLogs, GetDirectEventBusOptions("retrieve_logs_queue", GatewayLogging, "retrieve_logs")},
        };

        /// <summary>
        /// This is a plain dictionary lookup, so an unknown key throws KeyNotFoundException and a
        /// null key throws ArgumentNullException.
        /// </summary>
        public static EventBusOptions GetOptions(string key)
        {
            return Options[key];
        }

        /// <summary>
        /// The Options initializer above can use this even though it is declared later, because a
        /// const is inlined at compile time; as a static readonly field it would still be null when
        /// Options is built.
        /// </summary>
        private const string GatewayLogging = "gateway_logging";

        private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
        {
            // Durable, as the publishers (016, 040) declare these exchanges and queues; the other three
            // flags are false and no extra arguments are passed, so every logging queue shares the
            // same settings.
            return new EventBusOptions(queueName, exchange, "direct", routingKey, queueOptions: new QueueOptions(true, false, false, false, null));
        }
    }
}
