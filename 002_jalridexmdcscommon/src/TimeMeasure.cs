using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace jalridex.mdcs.common;

/// <summary>
/// Measures how long a piece of work takes and logs the elapsed time when it ends.
/// </summary>
public static class TimeMeasure
{
    private const string ElapsedSuffix = " took {ElapsedMilliseconds} ms";

    /// <summary>
    /// Starts a timer that writes the console log line when disposed.
    /// </summary>
    public static IDisposable Start(string message, LoggerName loggerName, LogLevel logLevel = LogLevel.Debug) =>
        new Timer(elapsed => ServiceLogger.Log(loggerName, $"{message} took {elapsed.TotalMilliseconds:F0} ms", logLevel));

    /// <summary>
    /// Starts a timer that writes the template with the elapsed time through Serilog when disposed.
    /// </summary>
    public static IDisposable Start(TemplateLog templateLog, LogEventLevel logEventLevel = LogEventLevel.Debug) =>
        new Timer(elapsed => Write(templateLog, logEventLevel, elapsed));

    public static async Task Measure(TemplateLog templateLog, Func<Task> action,
        LogEventLevel logEventLevel = LogEventLevel.Debug, Action<TimeSpan>? onCompleted = null)
    {
        await Measure(templateLog, async () =>
        {
            await action().ConfigureAwait(false);
            return true;
        }, logEventLevel, onCompleted).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the work and logs its duration, also when it throws; onCompleted gets the duration
    /// only when it succeeds.
    /// </summary>
    public static async Task<T> Measure<T>(TemplateLog templateLog, Func<Task<T>> action,
        LogEventLevel logEventLevel = LogEventLevel.Debug, Action<TimeSpan>? onCompleted = null)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var result = await action().ConfigureAwait(false);
            onCompleted?.Invoke(stopwatch.Elapsed);
            return result;
        }
        finally
        {
            Write(templateLog, logEventLevel, stopwatch.Elapsed);
        }
    }

    private static void Write(TemplateLog templateLog, LogEventLevel logEventLevel, TimeSpan elapsed)
    {
        if (!Log.IsEnabled(logEventLevel))
            return;

        Log.Write(logEventLevel, templateLog.Template + ElapsedSuffix,
            [.. templateLog.DataObjects, (long)elapsed.TotalMilliseconds]);
    }

    private sealed class Timer(Action<TimeSpan> onStop) : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            onStop(_stopwatch.Elapsed);
        }
    }
}
