namespace jalridex.mdcs.common;

/// <summary>
/// Closing a download stream failed inside the transport, e.g. the connection broke.
/// </summary>
public sealed class InternalDisposeException(string message, Exception innerException) : Exception(message, innerException);

/// <summary>
/// Closing a download stream failed because its server could not be reached.
/// </summary>
public sealed class UnavailableDisposeException(string message, Exception innerException) : Exception(message, innerException);
