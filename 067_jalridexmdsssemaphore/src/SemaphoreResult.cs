namespace jalridex.mdss.semaphore;

/// <summary>
/// Execute: this instance holds the key. Ping: it has just claimed a free key and executes from the next tick.
/// Wait: another instance holds the key.
/// </summary>
public enum SemaphoreResult
{
    Execute,
    Wait,
    Ping
}
