/*
 * Adds an EF Core logging hook that reports only execution-strategy retries to the static Serilog
 * logger. It returns the options builder so the call can be chained.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using Serilog;

namespace jalridex.mdss.database.common;

public static class DbContextOptionsBuilderExtensions
{
    public static DbContextOptionsBuilder LogExecutionStrategyRetryException(this DbContextOptionsBuilder options)
    {
        return options.LogTo((eventId, _) => eventId.Id == CoreEventId.ExecutionStrategyRetrying,
            eventData =>
            {
                if (eventData is not ExecutionStrategyEventData retryEventData)
                {
                    Log.Error("Database operation failed. EventId {EventId}, EventIdCode {EventIdCode}.", eventData.EventId, eventData.EventIdCode);
                    return;
                }

                var exceptions = retryEventData.ExceptionsEncountered;
                // ExceptionsEncountered grows by one per failed attempt, so its count is the retry
                // number and [^1] is the latest failure. After two failures it logs Retry #2 with
                // the second exception.
                Log.Error(exceptions[^1], "Database operation failed. Retry #{RetryNr} with delay {Delay}.", exceptions.Count, retryEventData.Delay);
                return;
            });

    }
}
