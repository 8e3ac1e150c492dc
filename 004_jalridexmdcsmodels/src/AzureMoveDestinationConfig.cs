/*
 * Move destination settings that add a target container name.
 */
namespace jalridex.mdcs.models
{
    public sealed class AzureMoveDestinationConfig : MoveDestinationConfig
    {
        public string ContainerName { get; init; }
    }
}
