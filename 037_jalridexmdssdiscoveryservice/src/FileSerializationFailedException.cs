using System;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Indicates that the file information could not be serialized.
/// </summary>
public sealed class FileSerializationFailedException : Exception
{
    /// <summary>
    /// Falls back to a fixed default message when callers supply no wording.
    /// </summary>
    public FileSerializationFailedException()
        : base("File information could not be serialized")
    {
    }

    public FileSerializationFailedException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the underlying failure as InnerException so its cause and stack trace survive.
    /// </summary>
    public FileSerializationFailedException(string message,
        Exception innerException)
        : base(message, innerException)
    {
    }
}
