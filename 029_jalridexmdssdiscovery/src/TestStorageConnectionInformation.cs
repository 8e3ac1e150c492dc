/*
 * Serializable holder of a single storage protocol type, given at construction and settable later.
 */
namespace jalridex.mdss.discovery
{
    [Serializable]
    public sealed class TestStorageConnectionInformation(StorageProtocolType storageProtocolType)
    {
        public StorageProtocolType StorageProtocolType { get; set; } = storageProtocolType;
    }
}
