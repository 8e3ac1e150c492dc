/*
 * Declares seven sealed exception types, each with one constructor taking only a message and
 * another that also wraps an inner exception. Because they are distinct types, callers can catch
 * each kind of failure separately. All derive directly from Exception, so a general catch still
 * receives them. Sealing stops further subclassing.
 */
namespace jalridex.mdss.remediations
{
  public sealed class DeleteFoldersException : Exception
  {
    public DeleteFoldersException(string errorMessage) : base(errorMessage) { }

    /// <summary>
    /// Passing innerException keeps the original failure reachable through InnerException, along
    /// with its stack trace, for diagnosis.
    /// </summary>
    public DeleteFoldersException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
  }

  public sealed class ObjectCopyMetadataException : Exception
  {
    public ObjectCopyMetadataException(string errorMessage) : base(errorMessage) { }

    public ObjectCopyMetadataException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
  }

  public sealed class ObjectDeleteException : Exception
  {
    public ObjectDeleteException(string errorMessage) : base(errorMessage) { }

    public ObjectDeleteException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
  }

  public sealed class ObjectDownloadException : Exception
  {
    public ObjectDownloadException(string errorMessage) : base(errorMessage) { }

    public ObjectDownloadException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
  }

  public sealed class ObjectRenameException : Exception
  {
    public ObjectRenameException(string errorMessage) : base(errorMessage) { }

    public ObjectRenameException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
  }

  public sealed class ObjectUploadException : Exception
  {
    public ObjectUploadException(string errorMessage) : base(errorMessage) { }

    public ObjectUploadException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
  }

  /// <summary>
  /// Unlike the others, this type names its parameter message rather than errorMessage, which
  /// matters only to callers using named arguments.
  /// </summary>
  public sealed class SanitizationException : Exception
  {
    public SanitizationException(string message) : base(message) { }

    public SanitizationException(string message, Exception innerException) : base(message, innerException) { }
  }
}
