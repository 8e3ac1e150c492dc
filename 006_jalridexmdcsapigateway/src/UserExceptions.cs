/*
 * User and version exceptions, several of which pair a readable message with a message key.
 */
namespace jalridex.mdcs.api.gateway
{
    internal sealed class UnableToRetrieveBuildVersionException : ApiGatewayException
    {
        public UnableToRetrieveBuildVersionException(string? message = null)
        {
            // A null, empty or whitespace message falls back to the default text; the key is fixed
            // in either case.
            Message = string.IsNullOrWhiteSpace(message)
                ? "Unable to retrieve the version due to an unknown issue. Please contact JALRIDEX support center."
                : message;
            MessageKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_BUILD_VERSION";
        }
    }

    internal sealed class InvalidUserNameOrPasswordException : UserException
    {
        public InvalidUserNameOrPasswordException() : base()
        {
            // Both texts are fixed, so every instance reports the same message.
            Message = "Invalid username or password.";
            MessageKey = "REST_API_MSG_INVALID_USERNAME_OR_PASSWORD";
        }
    }

    internal abstract class UserException : ApiGatewayException
    {
        /// <summary>
        /// Overrides the inherited virtual Message so that subclasses set it through this init
        /// property.
        /// </summary>
        public override string Message { get; init; }

        protected UserException() { }
    }

    internal sealed class UserLimitExceededException : ApiGatewayException
    {
        /// <summary>
        /// The key and message come from the caller unchanged.
        /// </summary>
        public UserLimitExceededException(string messageKey, string message)
        {
            MessageKey = messageKey;
            Message = message;
        }
    }

    internal sealed class UsersNotAvailableForStorageException : Exception
    {
        public UsersNotAvailableForStorageException(string? message) : base(message) { }
    }
}
