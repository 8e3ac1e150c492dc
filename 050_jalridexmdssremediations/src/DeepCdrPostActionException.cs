/*
 * Defines a sealed exception carrying a message, optionally wrapping the exception that caused it.
 */
namespace jalridex.mdss.remediations;

public sealed class DeepCdrPostActionException : Exception
{
    public DeepCdrPostActionException(string message, Exception innerException) 
        : base(message, innerException)
    {
    }

    public DeepCdrPostActionException(string message) : base(message)
    {
    }
}
