/*
 * Serializable storage description; its string members start as null despite non-nullable types,
 * so callers must assign them.
 */
namespace jalridex.mdss.discovery
{
    [Serializable]
    public sealed class GenericStorage
    {
        public string Name { get; set; } = null!;

        public StorageTypeMessage StorageType { get; set; }

        public string Source { get; set; } = null!;

        public string StorageFunctionality { get; set; } = null!;
    }
}
