/*
 * Maps event names to event bus options. AddLog is the only key, built from the add_log_queue and
 * add_log names and the direct type.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public static class LoggingEvents
{
    public const string AddLog = nameof(AddLog);

    public static EventBusOptions GetOptions(string key)
    {
        // An unknown key throws KeyNotFoundException from the dictionary indexer.
        return Options[key];
    }

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            AddLog,
            new EventBusOptions("add_log_queue", "add_log", "direct", "add_log", new QueueOptions())
        }
    };
}
