using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// A failed Graph request; the Graph or sign-in failure is kept as the inner exception.
/// </summary>
public class MicrosoftGraphStorageException : Exception
{
    public MicrosoftGraphStorageException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }

    /// <summary>
    /// The code Graph ("Authorization_RequestDenied") or the sign-in service ("invalid_client")
    /// gave for the failure, from the nearest inner exception that has one; empty when none has.
    /// </summary>
    public static string GetServiceErrorCode(MicrosoftGraphStorageException exception)
    {
        for (Exception? e = exception; e != null; e = e.InnerException)
        {
            switch (e)
            {
                case ODataError { Error.Code: { Length: > 0 } code }:
                    return code;
                case MsalServiceException { ErrorCode: { Length: > 0 } code }:
                    return code;
            }
        }

        return string.Empty;
    }
}

public sealed class StorageDrivesRequestException(string message, Exception? innerException = null)
    : MicrosoftGraphStorageException(message, innerException);

public sealed class StorageDriveItemsRequestException(string message, Exception? innerException = null)
    : MicrosoftGraphStorageException(message, innerException);
