namespace jalridex.mdcs.common;

internal static class LogLevelExtensions
{
    /// <summary>
    /// Gives the level text as upper case, for example Warning becomes "WARNING".
    /// </summary>
    public static string ToUpper(this LogLevel logLevel) =>
        logLevel.ToString().ToUpper();

    /// <summary>
    /// Returns whether the log level contains the specified log level.
    /// If the log level is lower than the specified log level, this function returns true.
    /// Ex: LogLevel.Information.Contains(LogLevel.Debug) == false
    ///     LogLevel.Debug.Contains(LogLevel.Debug) == true
    /// </summary>
    /// <param name="logLevel">The log level to check against.</param>
    /// <param name="contained">The specified options to look for.</param>
    /// <returns></returns>
    public static bool Contains(this LogLevel logLevel, LogLevel contained)
    {
        // Debug through Error turn on their own level and every higher one. Verbose turns on
        // every level, Fatal turns on only Fatal, and unknown values log nothing.
        return logLevel switch
        {
            LogLevel.Verbose => contained >= LogLevel.Verbose,
            LogLevel.Debug => contained >= LogLevel.Debug,
            LogLevel.Information => contained >= LogLevel.Information,
            LogLevel.Warning => contained >= LogLevel.Warning,
            LogLevel.Error => contained >= LogLevel.Error,
            LogLevel.Fatal => contained == LogLevel.Fatal,
            _ => false
        };
    }
}
