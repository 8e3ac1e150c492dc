/*
 * Sealed exception type carrying only a message, through a primary constructor.
 */
namespace jalridex.mdss.storages;

public sealed class UnableToRetrieveStoragesFromAccountException(string message) : Exception(message);
