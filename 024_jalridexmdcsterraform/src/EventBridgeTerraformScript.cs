/*
 * Adds a StorageId to a stored script, the field TerraformScriptProvider searches on.
 */
namespace jalridex.mdcs.terraform;

public sealed class EventBridgeTerraformScript : TerraformScript
{
    public string? StorageId { get; init; }
}
