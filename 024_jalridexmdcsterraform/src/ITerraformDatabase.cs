/*
 * Generic storage over collections named at each call, built on MongoDB driver filter and find
 * types. Writes report success as a bool, and a lookup may find nothing.
 */
using MongoDB.Driver;

namespace jalridex.mdcs.terraform;

public interface ITerraformDatabase
{
    Task<bool> InsertOne<T>(T item, string collectionName, CancellationToken cancellationToken = default);

    Task<bool> DeleteOne<T>(string itemId, string collectionName, CancellationToken cancellationToken = default);

    Task<T?> GetOneByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName,
                               FindOptions<T>? findOptions = null, CancellationToken cancellationToken = default);
}
