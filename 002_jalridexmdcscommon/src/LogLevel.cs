namespace jalridex.mdcs.common;

/// <summary>
/// Levels of the console ServiceLogger, lowest first. Both generations of callers use it, so the
/// short and upper-case spellings are aliases of the same level.
/// </summary>
public enum LogLevel
{
    Verbose = 0,
    Debug = 1,
    Information = 2,
    Info = Information,
    INF = Information,
    Notice = 3,
    Warning = 4,
    Warn = Warning,
    WARN = Warning,
    Error = 5,
    ERROR = Error,
    Critical = 6,
    High = Critical,
    Fatal = 7
}
