namespace jalridex.mdcs.storages;

public static class StorageUserRetrieverOptions
{
    /// <summary>
    /// Page size of the user listings that back the users filter.
    /// </summary>
    public const int MaxUsersRetrieved = 100;
}
