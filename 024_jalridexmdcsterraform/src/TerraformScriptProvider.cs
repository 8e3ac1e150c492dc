/*
 * Stores, deletes and looks up Terraform script documents in one collection through the injected
 * database. A lookup by storage id reads that collection as EventBridgeTerraformScript and matches
 * on its StorageId field.
 */
using MongoDB.Driver;

namespace jalridex.mdcs.terraform;

public sealed class TerraformScriptProvider : ITerraformScriptProvider
{
    private const string TerraformScriptsCollection = "terraform_script_files";
    private readonly ITerraformDatabase _database;

    public TerraformScriptProvider(ITerraformDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public async Task<bool> Add(TerraformScript item,
                                CancellationToken cancellationToken = default)
        => await _database.InsertOne(item, TerraformScriptsCollection, cancellationToken)
                          .ConfigureAwait(false);

    /// <summary>
    /// Returns false unless exactly one document with that id was removed, following DeleteOne's
    /// rule.
    /// </summary>
    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
        => await _database.DeleteOne<TerraformScript>(id, TerraformScriptsCollection,
                                                      cancellationToken)
                          .ConfigureAwait(false);

    public Task<EventBridgeTerraformScript?> GetByStorageId(string id,
                                                            CancellationToken cancellationToken
                                                                = default)
        => _database.GetOneByFilter(GetItemByStorageIdFilter(id), TerraformScriptsCollection,
                                    cancellationToken: cancellationToken)!;

    private static FilterDefinition<EventBridgeTerraformScript> GetItemByStorageIdFilter(
        string storageId)
        => Builders<EventBridgeTerraformScript>.Filter.Eq(item => item.StorageId, storageId);
}
