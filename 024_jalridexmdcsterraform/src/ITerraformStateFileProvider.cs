/*
 * Same contract as ITerraformScriptProvider, but for state files, and every call requires a
 * cancellation token.
 */
namespace jalridex.mdcs.terraform;

public interface ITerraformStateFileProvider
{
    Task<bool> Add(TerraformStateFile file, CancellationToken cancellationToken);

    Task<bool> Delete(string id, CancellationToken cancellationToken);

    Task<EventBridgeTerraformStateFile?> GetByStorageId(string storageId, CancellationToken cancellationToken);
}
