/*
 * Extends the EventBridge metadata with a storage id, an enable flag, a prefix and an assumed role
 * ARN. It is the type registered on ProcessMetadata for serialization.
 */
namespace jalridex.mdcs.terraform;

public sealed class EventBridgeTerraformScriptMetadata : EventBridgeTerraformProcessMetadata
{
    public string? StorageId { get; init; }
    public bool IsEventBridgeEnabled { get; init; }
    public string? Prefix { get; init; }
    public string? AssumeRoleArn { get; init; }
}
