/*
 * Defines the exceptions the Box layer throws. All derive from one abstract base, so a caller can
 * catch every Box request failure with a single clause, as BoxStorageUsersRetriever does.
 * Exceptions with internal constructors can only be raised from inside this assembly.
 */
using System;

namespace jalridex.mdcs.box
{
    public sealed class BoxFolderNotFoundException : BoxSdkRequestException
    {
        public BoxFolderNotFoundException(string message) : base(message)
        {
        }
    }

    public sealed class BoxGroupNotFoundException : BoxSdkRequestException
    {
        internal BoxGroupNotFoundException(string message) : base(message)
        {
        }
    }

    public sealed class BoxMetadataClonerException : BoxSdkRequestException
    {
        public BoxMetadataClonerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class BoxUserNotFoundException : BoxSdkRequestException
    {
        public BoxUserNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Both client initializers raise this. The admin initializer uses it for any failure. The user
    /// initializer uses it for a blank user ID and for any error not classed as needing user
    /// action.
    /// </summary>
    public sealed class BoxClientRequestException : BoxSdkRequestException
    {
        internal BoxClientRequestException(string message) : base(message)
        {
        }

        internal BoxClientRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class BoxFileAlreadyExistsException : BoxSdkRequestException
    {
        internal BoxFileAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class BoxGroupsRequestException : BoxSdkRequestException
    {
        internal BoxGroupsRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// BoxItemDeleter and BoxItemDownloader raise this, with the SDK failure as the inner
    /// exception.
    /// </summary>
    public sealed class BoxItemsRequestException : BoxSdkRequestException
    {
        internal BoxItemsRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// It cannot be thrown directly. Catching it catches every concrete Box request exception
    /// derived from it.
    /// </summary>
    public abstract class BoxSdkRequestException : Exception
    {
        protected BoxSdkRequestException(string message) : base(message)
        {
        }

        protected BoxSdkRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// BoxUserClientInitializer raises this when Box reports access_denied or
    /// password_reset_required for the user. The message includes the user ID and the SDK message.
    /// </summary>
    public sealed class BoxUserActionNeededException : BoxSdkRequestException
    {
        internal BoxUserActionNeededException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class BoxUsersRequestException : BoxSdkRequestException
    {
        internal BoxUsersRequestException(string message, Exception innerException) : base(message,
            innerException)
        {
        }
    }
}
