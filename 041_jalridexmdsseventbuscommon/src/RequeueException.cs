namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Thrown by a subscriber callback to have the delivery nacked with requeue instead of discarded.
/// </summary>
public sealed class RequeueException : Exception
{
    public RequeueException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
