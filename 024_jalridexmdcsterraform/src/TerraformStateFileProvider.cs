/*
 * Stores, deletes and looks up Terraform state documents in one collection through the injected
 * database, in the same way as TerraformScriptProvider. A lookup by storage id reads the
 * collection as EventBridgeTerraformStateFile and matches on its StorageId.
 */
using MongoDB.Driver;

namespace jalridex.mdcs.terraform;

public sealed class TerraformStateFileProvider : ITerraformStateFileProvider
{
    private const string TerraformStateFilesCollection = "terraform_state_files";
    private readonly ITerraformDatabase _database;

    public TerraformStateFileProvider(ITerraformDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public async Task<bool> Add(TerraformStateFile file,
                                CancellationToken cancellationToken)
        => await _database.InsertOne(file, TerraformStateFilesCollection, cancellationToken)
                          .ConfigureAwait(false);

    /// <summary>
    /// True only when the delete was acknowledged and exactly one document with the id was removed.
    /// </summary>
    public async Task<bool> Delete(string id, CancellationToken cancellationToken)
        => await _database.DeleteOne<TerraformStateFile>(id, TerraformStateFilesCollection,
                                                         cancellationToken)
                          .ConfigureAwait(false);

    public Task<EventBridgeTerraformStateFile?> GetByStorageId(string storageId,
                                                               CancellationToken
                                                                   cancellationToken)
        => _database.GetOneByFilter(GetFileByStorageIdFilter(storageId),
                                    TerraformStateFilesCollection,
                                    cancellationToken: cancellationToken);

    private static FilterDefinition<EventBridgeTerraformStateFile> GetFileByStorageIdFilter(
        string storageId)
        => Builders<EventBridgeTerraformStateFile>.Filter.Eq(file => file.StorageId, storageId);
}
