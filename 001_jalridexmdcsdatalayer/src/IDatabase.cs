/*
 * Wraps a MongoDB database behind generic helpers that each take a document type T and a
 * collection name string. Nothing links T to that name, so a caller must pass the collection that
 * actually holds T documents, or it reads and writes the wrong collection. Reads come in single,
 * all, sorted, paged, counted and streamed forms. Writes return a bool for single-document success
 * and a DbDeleteResult for bulk deletes.
 */
using System.Linq.Expressions;
using MongoDB.Driver;

namespace jalridex.mdcs.data.layer
{
    public interface IDatabase
    {
        /// <summary>
        /// Returns the raw driver collection, for queries the helpers below do not cover.
        /// </summary>
        IMongoCollection<T> GetCollection<T>(string collectionName);
        Task<bool> Ping(CancellationToken cancellationToken = default);

        string GetDatabaseUrl();

        /// <summary>
        /// Two DeleteOne overloads: one selects the document by its id string, the other by an
        /// arbitrary filter.
        /// </summary>
        Task<bool> DeleteOne<T>(string itemId, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> DeleteOne<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default);
        Task<T> GetFirst<T>(string collectionName, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteAll<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> UpdateOne<T>(string itemId, UpdateDefinition<T> updateDefinition, string collectionName, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a whole replacement document rather than an update definition; as an upsert, it
        /// inserts that document when the filter matches none.
        /// </summary>
        Task<bool> UpsertOne<T>(FilterDefinition<T> filterDefinition, T replacement, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> UpdateOneByFilter<T>(string itemId, FilterDefinition<T> filterDefinition, UpdateDefinition<T> updateDefinition,
            string collectionName, CancellationToken cancellationToken = default);
        Task<bool> ReplaceOne<T>(string itemId, T replacement, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> InsertOne<T>(T item, string collectionName, CancellationToken cancellationToken = default);
        Task InsertMany<T>(IEnumerable<T> items, string collectionName, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAll<T>(string collectionName, CancellationToken cancellationToken = default);
        Task<T> GetOneByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName, FindOptions<T> findOptions = default, CancellationToken cancellationToken = default);
        Task<T> GetOneByFilterSorted<T>(FilterDefinition<T> filterDefinition, SortDefinition<T> sortDefinition, string collectionName, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllByFilterSorted<T>(FilterDefinition<T> filterDefinition, SortDefinition<T> sortDefinition, string collectionName, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default);
        /// <summary>
        /// startIndex and count pick a window of the sorted matches; with a zero-based start, 20
        /// and 10 would ask for the 21st to 30th documents.
        /// </summary>
        Task<IEnumerable<T>> GetAllPagedByFilterAndSort<T>(FilterDefinition<T> filterDefinition, SortDefinition<T> sortDefinition, int startIndex, int count, string collectionName, CancellationToken cancellationToken = default);
        Task<long> CountByFilter<T>(FilterDefinition<T> filterDefinition, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> Any<T>(string collectionName, CancellationToken cancellationToken = default);
        /// <summary>
        /// Not async: it returns the driver's fluent pipeline, which the caller extends with stages
        /// and which runs only when a result is enumerated or awaited.
        /// </summary>
        IAggregateFluent<T> Aggregate<T>(AggregateOptions aggregateOptions, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> BulkWrite<T>(IEnumerable<WriteModel<T>> writeOperations, string collectionName, CancellationToken cancellationToken = default);
        Task<bool> CollectionExists(string collectionName, CancellationToken cancellationToken = default);
        Task DropCollection(string collectionName, CancellationToken cancellationToken = default);
        /// <summary>
        /// Streams matches as pages of up to pageSize items, consumed with await foreach.
        /// </summary>
        IAsyncEnumerable<IEnumerable<T>> GetAllByFilterPaginated<T>(FilterDefinition<T> filterDefinition, string collectionName, int pageSize, CancellationToken cancellationToken = default);
    }
}
