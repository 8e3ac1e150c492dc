/*
 * Holds a single required integer Depth setting for emptied-folder cleanup.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public class DeleteEmptyFoldersConfigDto
    {
        public required int Depth { get; set; }
    }
}
