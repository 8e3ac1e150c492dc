/*
 * Adds a StorageId to a state file, the field TerraformStateFileProvider searches on.
 */
namespace jalridex.mdcs.terraform;

public sealed class EventBridgeTerraformStateFile : TerraformStateFile
{
    public string? StorageId { get; init; }
}
