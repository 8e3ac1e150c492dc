/*
 * Two query-kind enums: one for user queries, one for storage lookups by id or by full
 * enumeration.
 */
namespace jalridex.mdcs.job.dispatcher;

public enum UsersQueryType
{
    TenantActiveUsers,
    NewUsers,
    AllActiveUsers,
    GetAllWithRole
}

public enum StorageDbQueryType
{
    GetById,
    EnumerateAll
}
