namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents an exception that is thrown when an error occurs while using the Azure Blob Storage SDK.
/// </summary>
public sealed class AzureBlobSdkException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AzureBlobSdkException" /> class
    /// with a specified error message and exception that caused the current exception.
    /// </summary>
    internal AzureBlobSdkException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
