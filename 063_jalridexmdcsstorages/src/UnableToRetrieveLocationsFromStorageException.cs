/*
 * Exception carrying only a message, with no inner exception, for failed location retrieval.
 */
namespace jalridex.mdcs.storages;

public sealed class UnableToRetrieveLocationsFromStorageException : Exception
{
    public UnableToRetrieveLocationsFromStorageException(string message) : base(message)
    {
    }
}
