/*
 * Storage-related exceptions. The three that derive from ApiGatewayException set MessageKey and
 * Message through their init properties. The two plain exceptions pass their message to Exception.
 * ProcessFilePathException carries no message, only a ProcessFileDto.
 */
namespace jalridex.mdcs.api.gateway
{
    internal sealed class FailedToCreateStorageException : ApiGatewayException
    {
        public FailedToCreateStorageException(string messageKey, string message)
        {
            MessageKey = messageKey;
            Message = message;
        }
    }

    internal sealed class FailedToUpdateStorageException : ApiGatewayException
    {
        public FailedToUpdateStorageException(string messageKey, string message)
        {
            MessageKey = messageKey;
            Message = message;
        }
    }

    internal sealed class LocationsNotAvailableForStorageException : Exception
    {
        public LocationsNotAvailableForStorageException(string? message) : base(message) { }
    }

    internal sealed class ProcessFilePathException : Exception
    {
        internal ProcessFilePathException(ProcessFileDto processFileDto)
        {
            // Keeps the DTO so that the code catching this exception can read it back through
            // Response.
            Response = processFileDto;
        }

        internal ProcessFileDto Response { get; }
    }

    internal sealed class ServiceUnavailableException : ApiGatewayException
    {
        public ServiceUnavailableException(string messageKey, string message)
        {
            MessageKey = messageKey;
            Message = message;
        }
    }
}
