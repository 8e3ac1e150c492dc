/*
 * Sealed, message-only exception with the Serializable attribute applied.
 */
namespace jalridex.mdss.storages;

[Serializable]
public sealed class UnableToRetrieveUsersFromStorageException(string message) : Exception(message);
