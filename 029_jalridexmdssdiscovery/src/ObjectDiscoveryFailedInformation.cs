namespace jalridex.mdss.discovery
{
    /// <summary>
    /// Only the path must be non-null. The hash and object id may be absent.
    /// </summary>
    [Serializable]
    public sealed class ObjectDiscoveryFailedInformation(string path, string? hash = null, string? objectId = null)
    {
        // Required metadata of the object that failed to be discovered
        public string Path { get; set; } = path ?? throw new ArgumentNullException(nameof(path));

        // Optional metadata of the object that failed to be discovered
        public string? Hash { get; set; } = hash;

        public string? ObjectId { get; set; } = objectId;
    }
}
