/*
 * Wraps a MongoDB database with generic insert, delete-by-id and find-first helpers, which the
 * script and state file providers call with their own collection names. The constructor resolves
 * the connection string once and binds to a fixed database. Each helper checks cancellation before
 * it contacts the server and then passes the token to the driver.
 */
using MongoDB.Driver;

namespace jalridex.mdcs.terraform;

public sealed class TerraformDatabase : ITerraformDatabase
{
    private readonly IMongoDatabase _mongoDatabase;

    public TerraformDatabase(string? connectionString = default)
    {
        // A null argument falls back to the MONGO_URL environment variable (a connection string or a
        // bare host, as 001 reads it); an empty result from
        // either falls back to a local default server.
        connectionString ??= Environment.GetEnvironmentVariable("MONGO_URL");
        if (string.IsNullOrEmpty(connectionString))
            connectionString = "mongodb://127.0.0.1:27017";
        else if (!connectionString.StartsWith("mongodb", StringComparison.OrdinalIgnoreCase))
            connectionString = $"mongodb://{connectionString}";
        var client = new MongoClient(connectionString);
        _mongoDatabase = client.GetDatabase("MDCS");
    }

    private IMongoCollection<T> GetCollection<T>(string collectionName)
        => _mongoDatabase.GetCollection<T>(collectionName);

    public async Task<bool> InsertOne<T>(T item,
                                         string collectionName,
                                         CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Driver failures surface as exceptions, so the true result only means the insert
        // completed.
        await GetCollection<T>(collectionName).InsertOneAsync(item, null, cancellationToken)
                                              .ConfigureAwait(false);
        return true;
    }

    public async Task<bool> DeleteOne<T>(string itemId,
                                         string collectionName,
                                         CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var result = await GetCollection<T>(collectionName).DeleteOneAsync(Builders<T>
                                                                              .Filter
                                                                              .Eq("Id", itemId),
                                                                           cancellationToken)
                                                           .ConfigureAwait(false);
        // Success means an acknowledged delete of exactly one document. No match, or an
        // unacknowledged write, returns false.
        return result is {IsAcknowledged: true, DeletedCount: 1};
    }

    public async Task<T?> GetOneByFilter<T>(FilterDefinition<T> filterDefinition,
                                            string collectionName,
                                            FindOptions<T>? findOptions = null,
                                            CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var cursor = await GetCollection<T>(collectionName).FindAsync(filterDefinition,
                                                                      findOptions,
                                                                      cancellationToken)
                                                           .ConfigureAwait(false);
        // Returns the first match in the cursor's order, or the default value (null for reference
        // types) when nothing matches.
        return await cursor.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }
}
