using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Represents an exception that occurs during a logging operation.
/// </summary>
public sealed class LogOperationException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LogOperationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">A message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public LogOperationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
