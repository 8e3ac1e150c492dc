/*
 * Exception carrying only a message, with no inner exception, for failed user retrieval.
 */
namespace jalridex.mdcs.storages;

public sealed class UnableToRetrieveUsersFromStorageException : Exception
{
    public UnableToRetrieveUsersFromStorageException(string message) : base(message)
    {
    }
}
