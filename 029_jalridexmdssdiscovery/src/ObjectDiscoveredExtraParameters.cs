/*
 * Immutable extra inputs for a discovered object: passwords, which must not be null, an optional
 * object id and a file-versions flag that defaults to false.
 */
namespace jalridex.mdss.discovery
{
    public sealed class ObjectDiscoveredExtraParameters
    {
        public ObjectDiscoveredExtraParameters(IEnumerable<string> passwords, string? objectId = null, bool fileVersionsDiscovered = false)
        {
            Passwords = passwords ?? throw new ArgumentNullException(nameof(passwords));
            ObjectId = objectId;
            FileVersionsDiscovered = fileVersionsDiscovered;
        }

        public IEnumerable<string> Passwords { get; }

        public string? ObjectId { get; }

        public bool FileVersionsDiscovered { get; }
    }
}
