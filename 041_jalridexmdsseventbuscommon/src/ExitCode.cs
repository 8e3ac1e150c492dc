namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Process exit codes set by the event bus.
/// </summary>
public enum ExitCode
{
    ConnectionError = 2
}
