/*
 * Selects which database query to run: by id, by name, by client id, with filters, all rows, or a
 * count of all rows.
 */
namespace jalridex.mdss.storages.service;

public enum DbQueryType
{
    GetById = 0,
    EnumerateAll = 1,
    CountAll = 2,
    EnumerateWithFilters = 3,
    GetByClientId = 4,
    GetByName = 5,
}
