/*
 * Stores and removes terraform scripts, and looks up a storage's EventBridge script, which may be
 * absent.
 */
namespace jalridex.mdcs.terraform;

public interface ITerraformScriptProvider
{
    Task<bool> Add(TerraformScript item, CancellationToken cancellationToken = default);

    Task<bool> Delete(string id, CancellationToken cancellationToken = default);

    Task<EventBridgeTerraformScript?> GetByStorageId(string id, CancellationToken cancellationToken = default);
}
