/*
 * Wraps one MongoDB database behind IDatabase. The constructor settles the connection string, and
 * every other method picks a collection by name and runs one driver call on it. The driver's
 * result comes back as a bool, count, item or list. Methods addressed by an item id build their
 * filter through IdFilter, and the id-based update paths share the private Update helper. A
 * missing document gives null/default for reads and false for writes rather than an exception,
 * while driver errors outside Ping propagate to the caller.
 */
using System.Runtime.CompilerServices;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// IDatabase on the MongoDB driver. Documents are addressed by their "Id" member, which the models
/// map to "_id".
/// </summary>
public sealed class MongoDatabase : IDatabase
{
    /// <summary>
    /// The normalised string, kept so GetDatabaseUrl can report what the client was built with.
    /// </summary>
    private readonly string _connectionString;
    private readonly IMongoDatabase _database;

    /// <summary>
    /// A null connection string falls back to the MONGO_URL environment variable (a connection
    /// string or a bare host), then to DatabaseConstants.MongoDbConnectionString.
    /// </summary>
    public MongoDatabase(string? connectionString = null)
    {
        connectionString ??= Environment.GetEnvironmentVariable("MONGO_URL");
        if (string.IsNullOrWhiteSpace(connectionString))
            connectionString = DatabaseConstants.MongoDbConnectionString;
        else if (!connectionString.StartsWith("mongodb", StringComparison.OrdinalIgnoreCase))
            connectionString = $"mongodb://{connectionString}";
        _connectionString = connectionString;
        // Each instance builds its own MongoClient, and the database name comes from
        // DatabaseConstants, not from the connection string.
        _database = new MongoClient(connectionString).GetDatabase(DatabaseConstants.DatabaseName);
    }

    /// <summary>
    /// Matches the member named "Id" against the string exactly as given, so the id must be in the
    /// form the model stores.
    /// </summary>
    private static FilterDefinition<T> IdFilter<T>(string itemId) => Builders<T>.Filter.Eq("Id", itemId);

    public IMongoCollection<T> GetCollection<T>(string collectionName) => _database.GetCollection<T>(collectionName);

    /// <summary>
    /// Sends the server's ping command. Any failure other than cancellation reads as unreachable,
    /// while a cancelled token still throws.
    /// </summary>
    public async Task<bool> Ping(CancellationToken cancellationToken = default)
    {
        try
        {
            await _database.RunCommandAsync<BsonDocument>(new BsonDocument("ping", 1), cancellationToken: cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return false;
        }
    }

    public string GetDatabaseUrl() => _connectionString;

    public Task<bool> DeleteOne<T>(string itemId, string collectionName, CancellationToken cancellationToken = default)
        => DeleteOne(IdFilter<T>(itemId), collectionName, cancellationToken);

    public async Task<bool> DeleteOne<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default)
    {
        var result = await GetCollection<T>(collectionName).DeleteOneAsync(filterDefinition, cancellationToken).ConfigureAwait(false);
        // True only for an acknowledged delete of exactly one document, so a missing id and an
        // unacknowledged write concern both give false.
        return result is { IsAcknowledged: true, DeletedCount: 1 };
    }

    /// <summary>
    /// No filter or sort, so which document comes first is up to the server; an empty collection
    /// gives default.
    /// </summary>
    public Task<T> GetFirst<T>(string collectionName, CancellationToken cancellationToken = default)
        => GetCollection<T>(collectionName).Find(FilterDefinition<T>.Empty).FirstOrDefaultAsync(cancellationToken);

    public async Task<DbDeleteResult> DeleteAll<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default)
    {
        var result = await GetCollection<T>(collectionName).DeleteManyAsync(filterDefinition, cancellationToken).ConfigureAwait(false);
        // DeletedCount is read only for an acknowledged result; otherwise the caller sees
        // IsAcknowledged false with a count of 0.
        return new DbDeleteResult { IsAcknowledged = result.IsAcknowledged, DeletedCount = result.IsAcknowledged ? result.DeletedCount : 0 };
    }

    public Task<bool> UpdateOne<T>(string itemId, UpdateDefinition<T> updateDefinition, string collectionName, CancellationToken cancellationToken = default)
        => Update(IdFilter<T>(itemId), updateDefinition, collectionName, cancellationToken);

    /// <summary>
    /// Replaces the first match, or inserts replacement when nothing matches. True when a document
    /// was matched or an upserted id came back.
    /// </summary>
    public async Task<bool> UpsertOne<T>(FilterDefinition<T> filterDefinition, T replacement, string collectionName, CancellationToken cancellationToken = default)
    {
        var result = await GetCollection<T>(collectionName)
            .ReplaceOneAsync(filterDefinition, replacement, new ReplaceOptions { IsUpsert = true }, cancellationToken).ConfigureAwait(false);
        return result.IsAcknowledged && (result.MatchedCount > 0 || result.UpsertedId != null);
    }

    /// <summary>
    /// The id and the extra filter are ANDed, so the update lands only when the document with that
    /// id also meets the condition. Otherwise it returns false, which lets callers make an update
    /// depend on the document's current state.
    /// </summary>
    public Task<bool> UpdateOneByFilter<T>(string itemId, FilterDefinition<T> filterDefinition, UpdateDefinition<T> updateDefinition,
        string collectionName, CancellationToken cancellationToken = default)
        => Update(Builders<T>.Filter.And(IdFilter<T>(itemId), filterDefinition), updateDefinition, collectionName, cancellationToken);

    /// <summary>
    /// True when a document matched, even if the update left it unchanged.
    /// </summary>
    private async Task<bool> Update<T>(FilterDefinition<T> filterDefinition, UpdateDefinition<T> updateDefinition, string collectionName, CancellationToken cancellationToken)
    {
        var result = await GetCollection<T>(collectionName).UpdateOneAsync(filterDefinition, updateDefinition, cancellationToken: cancellationToken).ConfigureAwait(false);
        return result.IsAcknowledged && result.MatchedCount > 0;
    }

    /// <summary>
    /// No upsert here: a missing id leaves the collection unchanged and returns false.
    /// </summary>
    public async Task<bool> ReplaceOne<T>(string itemId, T replacement, string collectionName, CancellationToken cancellationToken = default)
    {
        var result = await GetCollection<T>(collectionName).ReplaceOneAsync(IdFilter<T>(itemId), replacement, cancellationToken: cancellationToken).ConfigureAwait(false);
        return result.IsAcknowledged && result.MatchedCount > 0;
    }

    /// <summary>
    /// Returns true whenever the driver call completes. A rejected insert, such as a duplicate _id,
    /// surfaces as the driver's exception rather than as false.
    /// </summary>
    public async Task<bool> InsertOne<T>(T item, string collectionName, CancellationToken cancellationToken = default)
    {
        await GetCollection<T>(collectionName).InsertOneAsync(item, null, cancellationToken).ConfigureAwait(false);
        return true;
    }

    public Task InsertMany<T>(IEnumerable<T> items, string collectionName, CancellationToken cancellationToken = default)
        => GetCollection<T>(collectionName).InsertManyAsync(items, null, cancellationToken);

    /// <summary>
    /// Reads the whole collection into one in-memory list; GetAllByFilterPaginated reads in pages
    /// instead.
    /// </summary>
    public async Task<IEnumerable<T>> GetAll<T>(string collectionName, CancellationToken cancellationToken = default)
        => await GetCollection<T>(collectionName).Find(FilterDefinition<T>.Empty).ToListAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// findOptions may be null, as callers pass it. The cursor is disposed after its first document
    /// is read, and an empty result gives default.
    /// </summary>
    public async Task<T> GetOneByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName, FindOptions<T> findOptions = default, CancellationToken cancellationToken = default)
    {
        using var cursor = await GetCollection<T>(collectionName).FindAsync(filterDefinition, findOptions, cancellationToken).ConfigureAwait(false);
        return await cursor.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task<T> GetOneByFilterSorted<T>(FilterDefinition<T> filterDefinition, SortDefinition<T> sortDefinition, string collectionName, CancellationToken cancellationToken = default)
        => GetCollection<T>(collectionName).Find(filterDefinition).Sort(sortDefinition).FirstOrDefaultAsync(cancellationToken);

    public async Task<IEnumerable<T>> GetAllByFilterSorted<T>(FilterDefinition<T> filterDefinition, SortDefinition<T> sortDefinition, string collectionName, CancellationToken cancellationToken = default)
        => await GetCollection<T>(collectionName).Find(filterDefinition).Sort(sortDefinition).ToListAsync(cancellationToken).ConfigureAwait(false);

    public async Task<IEnumerable<T>> GetAllByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default)
        => await GetCollection<T>(collectionName).Find(filterDefinition).ToListAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Skip and limit apply after the sort: startIndex 20 and count 10 return the 21st to 30th
    /// documents in sort order. If the sort leaves ties, pages fetched in separate calls can
    /// overlap or miss documents.
    /// </summary>
    public async Task<IEnumerable<T>> GetAllPagedByFilterAndSort<T>(FilterDefinition<T> filterDefinition, SortDefinition<T> sortDefinition, int startIndex, int count, string collectionName, CancellationToken cancellationToken = default)
        => await GetCollection<T>(collectionName).Find(filterDefinition).Sort(sortDefinition).Skip(startIndex).Limit(count)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Counts matching documents on the server instead of using collection metadata, so the filter
    /// is applied exactly.
    /// </summary>
    public Task<long> CountByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default)
        => GetCollection<T>(collectionName).CountDocumentsAsync(filterDefinition, cancellationToken: cancellationToken);

    /// <summary>
    /// Limit(1) lets the server stop at the first document; true for any non-empty collection.
    /// </summary>
    public Task<bool> Any<T>(string collectionName, CancellationToken cancellationToken = default)
        => GetCollection<T>(collectionName).Find(FilterDefinition<T>.Empty).Limit(1).AnyAsync(cancellationToken);

    public IAggregateFluent<T> Aggregate<T>(AggregateOptions aggregateOptions, string collectionName, CancellationToken cancellationToken = default)
        => GetCollection<T>(collectionName).Aggregate(aggregateOptions);

    /// <summary>
    /// An empty set of writes has nothing to send and counts as done.
    /// </summary>
    public async Task<bool> BulkWrite<T>(IEnumerable<WriteModel<T>> writeOperations, string collectionName, CancellationToken cancellationToken = default)
    {
        // Materialised once, so a lazy sequence is enumerated a single time and the empty check
        // sees exactly what is sent.
        var writes = writeOperations.ToList();
        if (writes.Count == 0)
            return true;
        var result = await GetCollection<T>(collectionName).BulkWriteAsync(writes, cancellationToken: cancellationToken).ConfigureAwait(false);
        return result.IsAcknowledged;
    }

    public async Task<bool> CollectionExists(string collectionName, CancellationToken cancellationToken = default)
    {
        // The name filter runs on the server, so the cursor holds at most the one matching name.
        var options = new ListCollectionNamesOptions { Filter = new BsonDocument("name", collectionName) };
        using var names = await _database.ListCollectionNamesAsync(options, cancellationToken).ConfigureAwait(false);
        return await names.AnyAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task DropCollection(string collectionName, CancellationToken cancellationToken = default)
        => _database.DropCollectionAsync(collectionName, cancellationToken);

    /// <summary>
    /// Pages follow _id order and each page starts after the last _id of the one before, so
    /// documents that leave the filter while the caller works on a page skip no others.
    /// </summary>
    public async IAsyncEnumerable<IEnumerable<T>> GetAllByFilterPaginated<T>(FilterDefinition<T> filterDefinition, string collectionName, int pageSize,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Works on raw BsonDocument so the _id bound can be combined with any rendered filter;
        // documents become T only after a page is read.
        var collection = GetCollection<BsonDocument>(collectionName);
        var filter = filterDefinition.RenderToBsonDocument();
        BsonValue? lastId = null;
        while (true)
        {
            // Later pages add "_id greater than the previous page's last _id". Example: pageSize
            // 100 with 250 matches gives pages of 100, 100 and 50, and the short last page ends
            // the loop without another query.
            var pageFilter = lastId == null
                ? filter
                : new BsonDocument("$and", new BsonArray { filter, new BsonDocument("_id", new BsonDocument("$gt", lastId)) });
            var page = await collection.Find(pageFilter).Sort(Builders<BsonDocument>.Sort.Ascending("_id")).Limit(pageSize)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            // An empty page ends the stream, for example when the match count is an exact multiple
            // of pageSize and the last full page was already returned.
            if (page.Count == 0)
                yield break;
            // Taken before yielding, so the next page's bound is fixed even if the caller changes
            // or deletes these documents.
            lastId = page[^1]["_id"];
            yield return page.ConvertAll(document => BsonSerializer.Deserialize<T>(document));
            if (page.Count < pageSize)
                yield break;
        }
    }
}
